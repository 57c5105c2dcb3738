/*
 * Gives typed access to a native user account record held by m_user_record, with each property
 * reading or writing a fixed byte offset of that block. Text fields are fixed-width byte buffers
 * exposed read-only as strings. Dates are 32-bit ints converted through get_datetime and
 * set_datetime, and flags are ints shown as bools. The owner flag decides whether Dispose or the
 * finalizer hands the block to delete.
 */
using MT4;
using System;
using System.Runtime.ExceptionServices;
using static Elviria.MT4Net.Module1;
namespace Elviria.MT4Net
{
	public partial class UserRecord : IDisposable
	{
		private unsafe MT4.UserRecord* m_user_record = null;

		/// <summary>False for a wrapper over memory that an array or the record that holds it owns; it frees nothing.</summary>
		private bool m_owner;

		/// <summary>
		/// Pass owner false for a record that sits inside a larger native block, such as an element
		/// of UserRecordArray; such a wrapper never frees it.
		/// </summary>
		public unsafe UserRecord(MT4.UserRecord* record, bool owner = true)
		{
			m_user_record = record;
			m_owner = owner;
		}
		public unsafe int Login
		{
			get
			{
				return *(int*)((IntPtr)m_user_record + 0);
			}
			set
			{
				*(int*)((IntPtr)m_user_record + 0) = value;
			}
		}

		public unsafe string Group
		{
			get
			{
				// new string(sbyte*) reads bytes up to the first zero and decodes them with the
				// system's default code page. Group's buffer runs from offset 4 up to Password at
				// 20, so it holds at most 16 bytes including its terminating zero.
				return new string((SByte*)((IntPtr)m_user_record + 4));
			}
		}

		public unsafe string Password
		{
			get
			{
				// This string has no setter, so the text can only be changed by writing the native
				// bytes through the pointer from ToAPI.
				return new string((SByte*)((IntPtr)m_user_record + 20));
			}
		}

		public unsafe bool Enable
		{
			get
			{
				// Any nonzero int reads as true, and the setter writes exactly 1 or 0.
				return *(int*)((IntPtr)m_user_record + 36) != 0;
			}
			set
			{
				*(int*)((IntPtr)m_user_record + 36) = (value ? 1 : 0);
			}
		}

		public unsafe bool EnableChangePassword
		{
			get
			{
				return *(int*)((IntPtr)m_user_record + 40) != 0;
			}
			set
			{
				*(int*)((IntPtr)m_user_record + 40) = (value ? 1 : 0);
			}
		}

		public unsafe bool EnableReadOnly
		{
			get
			{
				return *(int*)((IntPtr)m_user_record + 44) != 0;
			}
			set
			{
				*(int*)((IntPtr)m_user_record + 44) = (value ? 1 : 0);
			}
		}

		public unsafe string PasswordInvestor
		{
			get
			{
				return new string((SByte*)((IntPtr)m_user_record + 60));
			}
		}

		public unsafe string PasswordPhone
		{
			get
			{
				return new string((SByte*)((IntPtr)m_user_record + 76));
			}
		}

		public unsafe string Name
		{
			get
			{
				return new string((SByte*)((IntPtr)m_user_record + 108));
			}
		}

		public unsafe DateTime RegDate
		{
			get
			{
				// RegDate, LastDate and Timestamp store 32-bit ints at 668, 672 and 684, and
				// get_datetime and set_datetime convert them on every access.
				return (get_datetime(*(int*)((IntPtr)m_user_record + 668)));
			}
			set
			{
				*(int*)((IntPtr)m_user_record + 668) = (set_datetime(value));
			}
		}

		public unsafe DateTime LastDate
		{
			get
			{
				return (get_datetime(*(int*)((IntPtr)m_user_record + 672)));
			}
			set
			{
				*(int*)((IntPtr)m_user_record + 672) = (set_datetime(value));
			}
		}

		public unsafe int Leverage
		{
			get
			{
				return *(int*)((IntPtr)m_user_record + 676);
			}
			set
			{
				*(int*)((IntPtr)m_user_record + 676) = value;
			}
		}

		public unsafe int AgentAccount
		{
			get
			{
				return *(int*)((IntPtr)m_user_record + 680);
			}
			set
			{
				*(int*)((IntPtr)m_user_record + 680) = value;
			}
		}

		public unsafe DateTime Timestamp
		{
			get
			{
				return (get_datetime(*(int*)((IntPtr)m_user_record + 684)));
			}
			set
			{
				*(int*)((IntPtr)m_user_record + 684) = (set_datetime(value));
			}
		}

		public unsafe double Balance
		{
			get
			{
				// The balance and equity doubles run in eight-byte steps from offset 696 through
				// 752.
				return *(double*)((IntPtr)m_user_record + 696);
			}
			set
			{
				*(double*)((IntPtr)m_user_record + 696) = value;
			}
		}

		public unsafe double PrevMonthBalance
		{
			get
			{
				return *(double*)((IntPtr)m_user_record + 704);
			}
			set
			{
				*(double*)((IntPtr)m_user_record + 704) = value;
			}
		}

		public unsafe double PrevBalance
		{
			get
			{
				return *(double*)((IntPtr)m_user_record + 712);
			}
			set
			{
				*(double*)((IntPtr)m_user_record + 712) = value;
			}
		}

		public unsafe double Credit
		{
			get
			{
				return *(double*)((IntPtr)m_user_record + 720);
			}
			set
			{
				*(double*)((IntPtr)m_user_record + 720) = value;
			}
		}

		public unsafe double Interestrate
		{
			get
			{
				return *(double*)((IntPtr)m_user_record + 728);
			}
			set
			{
				*(double*)((IntPtr)m_user_record + 728) = value;
			}
		}

		public unsafe double Taxes
		{
			get
			{
				return *(double*)((IntPtr)m_user_record + 736);
			}
			set
			{
				*(double*)((IntPtr)m_user_record + 736) = value;
			}
		}

		public unsafe double PrevmonthEquity
		{
			get
			{
				return *(double*)((IntPtr)m_user_record + 744);
			}
			set
			{
				*(double*)((IntPtr)m_user_record + 744) = value;
			}
		}

		public unsafe double PrevEquity
		{
			get
			{
				return *(double*)((IntPtr)m_user_record + 752);
			}
			set
			{
				*(double*)((IntPtr)m_user_record + 752) = value;
			}
		}

		public unsafe int SendReports
		{
			get
			{
				return *(int*)((IntPtr)m_user_record + 1048);
			}
			set
			{
				*(int*)((IntPtr)m_user_record + 1048) = value;
			}
		}

		public unsafe int MQID
		{
			get
			{
				return *(int*)((IntPtr)m_user_record + 1052);
			}
			set
			{
				*(int*)((IntPtr)m_user_record + 1052) = value;
			}
		}

		public unsafe uint UserColor
		{
			get
			{
				// The stored int is reinterpreted as uint without overflow checks, so -1 in memory
				// reads as 4294967295, and that value writes back as -1.
				return (unchecked((uint)(*(int*)((IntPtr)m_user_record + 1056))));
			}
			set
			{
				*(int*)((IntPtr)m_user_record + 1056) = (int)value;
			}
		}

		public unsafe override string ToString()
		{
			// Builds its text from raw offsets rather than the properties, except for Comment,
			// Country, City, State, Zipcode, Address, Phone, Email, Id and Status, which go
			// through members of this class. The result includes the text read from offset 20
			// (Password).
			return string.Format("Login: {0}, Group: {1}, Password: {2}, Enable: {3}, Name: {4}, Comment: {5}, Country: {6}, City: {7}, State: {8}, Zipcode: {9}, Address: {10}, Phone: {11}, Email: {12}, Id: {13}, Status: {14}, RegDate: {15}, LastDate: {16}, Leverage: {17}, AgentAccount: {18}, Timestamp: {19}, Balance: {20}, PrevMonthBalance: {21}, PrevBalance: {22}, Credit: {23}, Interestrate: {24}, Taxes: {25}, PrevmonthEquity: {26}, PrevEquity: {27}", *(int*)((IntPtr)m_user_record + 0), new string((SByte*)((IntPtr)m_user_record + 4)), new string((SByte*)((IntPtr)m_user_record + 20)), *(int*)((IntPtr)m_user_record + 36) != 0, new string((SByte*)((IntPtr)m_user_record + 108)), Comment, Country, City, State, Zipcode, Address, Phone, Email, Id, Status, get_datetime(*(int*)((IntPtr)m_user_record + 668)), get_datetime(*(int*)((IntPtr)m_user_record + 672)), *(int*)((IntPtr)m_user_record + 676), *(int*)((IntPtr)m_user_record + 680), get_datetime(*(int*)((IntPtr)m_user_record + 684)), *(double*)((IntPtr)m_user_record + 696), *(double*)((IntPtr)m_user_record + 704), *(double*)((IntPtr)m_user_record + 712), *(double*)((IntPtr)m_user_record + 720), *(double*)((IntPtr)m_user_record + 728), *(double*)((IntPtr)m_user_record + 736), *(double*)((IntPtr)m_user_record + 744), *(double*)((IntPtr)m_user_record + 752));
		}

		[HandleProcessCorruptedStateExceptions]
		protected virtual unsafe void Dispose(bool disposing)
		{
			if (disposing) {
				// An owned record is passed to delete, while a borrowed one is only forgotten. The
				// pointer is cleared either way, so the record must not be read after disposal.
				if (m_owner)
					delete(m_user_record);
				m_user_record = null;
			}
			else {
				if (m_owner)
					delete(m_user_record);
				m_user_record = null;
			}
		}

		/// <summary>Dispose the wrapper</summary>
		public void Dispose() 
		{
			Dispose(true);
			System.GC.SuppressFinalize(this);
		}

		public unsafe MT4.UserRecord* ToAPI()
		{
			// Hands out the raw pointer while keeping ownership, so when this wrapper owns the
			// block the pointer stays valid only until the wrapper is disposed or finalized.
			return m_user_record;
		}

		~UserRecord()
		{
			Dispose(false);
		}
	}
}
