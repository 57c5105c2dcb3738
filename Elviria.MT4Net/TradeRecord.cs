/*
 * Gives typed access to a native trade record held by m_trade_record, with each property reading
 * or writing a value at a fixed byte offset of that block. Time fields are kept natively as 32-bit
 * ints and pass through get_datetime and set_datetime on each read and write. Dispose, whether
 * called directly or by the finalizer, hands the block to delete only when the wrapper owns it,
 * and then clears the pointer, so no property may be used afterwards.
 */
using MT4;
using System;
using System.Runtime.ExceptionServices;
using static Elviria.MT4Net.Module1;
namespace Elviria.MT4Net
{
	public partial class TradeRecord : IDisposable
	{
		private unsafe MT4.TradeRecord* m_trade_record = null;

		/// <summary>False for a wrapper over memory that an array or the record that holds it owns; it frees nothing.</summary>
		private bool m_owner;

		/// <summary>
		/// With owner false the wrapper only views memory whose lifetime is managed elsewhere, such
		/// as one element of a native array, and the caller must keep that memory alive while the
		/// wrapper is in use.
		/// </summary>
		public unsafe TradeRecord(MT4.TradeRecord* record, bool owner = true)
		{
			m_trade_record = record;
			m_owner = owner;
		}
		public unsafe int Order
		{
			get
			{
				return *(int*)((IntPtr)m_trade_record + 0);
			}
			set
			{
				*(int*)((IntPtr)m_trade_record + 0) = value;
			}
		}

		public unsafe int Login
		{
			get
			{
				return *(int*)((IntPtr)m_trade_record + 4);
			}
			set
			{
				*(int*)((IntPtr)m_trade_record + 4) = value;
			}
		}

		public unsafe int Digits
		{
			get
			{
				return *(int*)((IntPtr)m_trade_record + 20);
			}
			set
			{
				*(int*)((IntPtr)m_trade_record + 20) = value;
			}
		}

		public unsafe TradeCommand TradeCmd
		{
			get
			{
				// The int at offset 24 is cast straight to TradeCommand with no range check, so an
				// unlisted number comes back as an undefined enum value.
				return (TradeCommand)(*(int*)((IntPtr)m_trade_record + 24));
			}
			set
			{
				*(int*)((IntPtr)m_trade_record + 24) = (int)value;
			}
		}

		public unsafe int Volume
		{
			get
			{
				return *(int*)((IntPtr)m_trade_record + 28);
			}
			set
			{
				*(int*)((IntPtr)m_trade_record + 28) = value;
			}
		}

		public unsafe DateTime OpenTime
		{
			get
			{
				// get_datetime turns the 32-bit int at offset 32 into a DateTime, and the setter
				// converts back through set_datetime, so the stored value is whatever that
				// conversion yields.
				return (get_datetime(*(int*)((IntPtr)m_trade_record + 32)));
			}
			set
			{
				*(int*)((IntPtr)m_trade_record + 32) = (set_datetime(value));
			}
		}

		public unsafe int State
		{
			get
			{
				return *(int*)((IntPtr)m_trade_record + 36);
			}
			set
			{
				*(int*)((IntPtr)m_trade_record + 36) = value;
			}
		}

		public unsafe double OpenPrice
		{
			get
			{
				// The open price, stop loss and take profit are 8-byte doubles laid out one after
				// another at 40, 48 and 56.
				return *(double*)((IntPtr)m_trade_record + 40);
			}
			set
			{
				*(double*)((IntPtr)m_trade_record + 40) = value;
			}
		}

		public unsafe double StopLoss
		{
			get
			{
				return *(double*)((IntPtr)m_trade_record + 48);
			}
			set
			{
				*(double*)((IntPtr)m_trade_record + 48) = value;
			}
		}

		public unsafe double TakeProfit
		{
			get
			{
				return *(double*)((IntPtr)m_trade_record + 56);
			}
			set
			{
				*(double*)((IntPtr)m_trade_record + 56) = value;
			}
		}

		public unsafe DateTime CloseTime
		{
			get
			{
				return (get_datetime(*(int*)((IntPtr)m_trade_record + 64)));
			}
			set
			{
				*(int*)((IntPtr)m_trade_record + 64) = (set_datetime(value));
			}
		}

		public DateTime ValueDate
		{
			get
			{
				DateTime valueDate = new DateTime(1970, 1, 1, 0, 0, 0);
				return (valueDate);
			}
			set
			{
			}
		}

		public unsafe DateTime Expiration
		{
			get
			{
				return (get_datetime(*(int*)((IntPtr)m_trade_record + 72)));
			}
			set
			{
				*(int*)((IntPtr)m_trade_record + 72) = (set_datetime(value));
			}
		}

		public unsafe SByte Reason
		{
			get
			{
				return *(SByte*)((IntPtr)m_trade_record + 76);
			}
			set
			{
				*(SByte*)((IntPtr)m_trade_record + 76) = value;
			}
		}

		public unsafe double ConvRateOpenTime
		{
			get
			{
				return *(double*)((IntPtr)m_trade_record + 80);
			}
			set
			{
				*(double*)((IntPtr)m_trade_record + 80) = value;
			}
		}

		public unsafe double ConvRateCloseTime
		{
			get
			{
				return *(double*)((IntPtr)m_trade_record + 88);
			}
			set
			{
				*(double*)((IntPtr)m_trade_record + 88) = value;
			}
		}

		public unsafe double Commission
		{
			get
			{
				return *(double*)((IntPtr)m_trade_record + 96);
			}
			set
			{
				*(double*)((IntPtr)m_trade_record + 96) = value;
			}
		}

		public unsafe double CommissionAgent
		{
			get
			{
				return *(double*)((IntPtr)m_trade_record + 104);
			}
			set
			{
				*(double*)((IntPtr)m_trade_record + 104) = value;
			}
		}

		public unsafe double Storage
		{
			get
			{
				return *(double*)((IntPtr)m_trade_record + 112);
			}
			set
			{
				*(double*)((IntPtr)m_trade_record + 112) = value;
			}
		}

		public unsafe double ClosePrice
		{
			get
			{
				return *(double*)((IntPtr)m_trade_record + 120);
			}
			set
			{
				*(double*)((IntPtr)m_trade_record + 120) = value;
			}
		}

		public unsafe double Profit
		{
			get
			{
				return *(double*)((IntPtr)m_trade_record + 128);
			}
			set
			{
				*(double*)((IntPtr)m_trade_record + 128) = value;
			}
		}

		public unsafe double Taxes
		{
			get
			{
				return *(double*)((IntPtr)m_trade_record + 136);
			}
			set
			{
				*(double*)((IntPtr)m_trade_record + 136) = value;
			}
		}

		public unsafe int Magic
		{
			get
			{
				return *(int*)((IntPtr)m_trade_record + 144);
			}
			set
			{
				*(int*)((IntPtr)m_trade_record + 144) = value;
			}
		}

		public unsafe int InternalId
		{
			get
			{
				return *(int*)((IntPtr)m_trade_record + 180);
			}
			set
			{
				*(int*)((IntPtr)m_trade_record + 180) = value;
			}
		}

		/// <summary>
		/// InternalId and Gateway_Order read and write the same four bytes at offset 180, so
		/// setting one changes the other.
		/// </summary>
		public unsafe int Gateway_Order
		{
			get
			{
				return *(int*)((IntPtr)m_trade_record + 180);
			}
			set
			{
				*(int*)((IntPtr)m_trade_record + 180) = value;
			}
		}

		public unsafe int Activation
		{
			get
			{
				return *(int*)((IntPtr)m_trade_record + 184);
			}
			set
			{
				*(int*)((IntPtr)m_trade_record + 184) = value;
			}
		}

		public int Spread
		{
			get
			{
				return 0;
			}
			set
			{
			}
		}

		/// <summary>
		/// Gateway_OpenPrice and Gateway_ClosePrice are 16-bit values packed at 188 and 190,
		/// filling the four bytes before the double MarginRate at 192.
		/// </summary>
		public unsafe short Gateway_OpenPrice
		{
			get
			{
				return *(short*)((IntPtr)m_trade_record + 188);
			}
			set
			{
				*(short*)((IntPtr)m_trade_record + 188) = value;
			}
		}

		public unsafe short Gateway_ClosePrice
		{
			get
			{
				return *(short*)((IntPtr)m_trade_record + 190);
			}
			set
			{
				*(short*)((IntPtr)m_trade_record + 190) = value;
			}
		}

		public unsafe double MarginRate
		{
			get
			{
				return *(double*)((IntPtr)m_trade_record + 192);
			}
			set
			{
				*(double*)((IntPtr)m_trade_record + 192) = value;
			}
		}

		public unsafe DateTime Timestamp
		{
			get
			{
				return (get_datetime(*(int*)((IntPtr)m_trade_record + 200)));
			}
			set
			{
				*(int*)((IntPtr)m_trade_record + 200) = (set_datetime(value));
			}
		}

		public unsafe override string ToString()
		{
			// Reads most fields straight from their offsets rather than through the properties, so
			// the text matches the properties only while both use the same offsets. Symbol is the
			// one value taken through a member of the class.
			return string.Format("Order: {0}, Login: {1}, Symbol: {2}, Digits: {3}, TradeCommand: {4}, OpenTime: {5}, OpenPrice: {6}, StopLoss: {7}, TakeProfit: {8}, ConvRateOpenTime: {9}, ConvRateCloseTime: {10}, CloseTime: {11}", *(int*)((IntPtr)m_trade_record + 0), *(int*)((IntPtr)m_trade_record + 4), Symbol, *(int*)((IntPtr)m_trade_record + 20), (TradeCommand)(*(int*)((IntPtr)m_trade_record + 24)), get_datetime(*(int*)((IntPtr)m_trade_record + 32)), *(double*)((IntPtr)m_trade_record + 40), *(double*)((IntPtr)m_trade_record + 48), *(double*)((IntPtr)m_trade_record + 56), *(double*)((IntPtr)m_trade_record + 80), *(double*)((IntPtr)m_trade_record + 88), get_datetime(*(int*)((IntPtr)m_trade_record + 64)));
		}

		[HandleProcessCorruptedStateExceptions]
		protected virtual unsafe void Dispose(bool disposing)
		{
			// The same steps run from Dispose and from the finalizer, since the block is unmanaged
			// memory that the garbage collector does not reclaim on its own.
			if (disposing) {
				if (m_owner)
					delete(m_trade_record);
				m_trade_record = null;
			}
			else {
				if (m_owner)
					delete(m_trade_record);
				m_trade_record = null;
			}
		}

		/// <summary>Dispose the wrapper</summary>
		public void Dispose() 
		{
			Dispose(true);
			// Suppressing finalization after an explicit Dispose stops the finalizer from running
			// Dispose(false) again on the already-cleared pointer.
			System.GC.SuppressFinalize(this);
		}

		public unsafe MT4.TradeRecord* ToAPI()
		{
			// Returns the raw pointer without giving up ownership. If this wrapper owns the block,
			// the block is still freed when the wrapper is disposed or finalized, so the caller
			// must not use the pointer beyond that.
			return m_trade_record;
		}

		~TradeRecord()
		{
			Dispose(false);
		}
	}
}
