/*
 * Gives managed read and write access to a native common-configuration record held by pointer,
 * with no copying. Each property works out an address from the start of the record and reads or
 * writes there directly. Most fields are 32-bit words addressed by word index, so word n is byte
 * 4n. Two fields are 16-bit halves addressed by byte, and dates pass through Module1.get_datetime
 * and Module1.set_datetime. Dispose frees the record through Module1.delete and zeroes the
 * pointer, after which any property access dereferences null.
 */
using System;

namespace Elviria.MT4Net
{
	public unsafe class  ConCommon: IDisposable 
	{
		/// <summary>
		/// Both branches free the record the same way; the split only keeps the standard disposing
		/// flag of the dispose pattern.
		/// </summary>
		protected virtual void  Dispose(bool disposing)
		{
			if (disposing)
			{
				this.ReleaseNative();
			}
			else
			{
				this.ReleaseNativeFinal();
			}
		}
		
		public void  Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Word 40, so byte 160. The getter reads it unsigned, and the setter writes the same 32
		/// bits through an int cast.
		/// </summary>
		public uint Address
		{
			get
			{
				return *((uint*)m_con_common + 40);
			}
			set 
			{
				*((int*)m_con_common + 40) = (int) value;
			}
		}

		/// <summary>
		/// Port and the four fields after it sit in consecutive words 41 to 45, which are bytes 164
		/// to 183.
		/// </summary>
		public int Port
		{
			get 
			{
				return *((int*)m_con_common + 41);
			}
			set
			{
				*((int*)m_con_common + 41) = value;
			}
		}

		public uint Timeout
		{
			get
			{
				return (uint) (*((int*)m_con_common +42));
			}
			set
			{
				*((int*)m_con_common + 42) = (int) value;
			}
		}

		/// <summary>
		/// The stored int is cast to DemoAccountType without a range check, so an unlisted number
		/// comes back as an unnamed enum value.
		/// </summary>
		public DemoAccountType TypeofDemo
		{
			get
			{
				return (DemoAccountType) (*((int*)m_con_common + 43));
			}
			set
			{
				*((int*)m_con_common + 43) = (int) value;
			}
		}

		public int TimeofDemo
		{
			get
			{
				return *((int*)m_con_common + 44);
			}
			set
			{
				*((int*)m_con_common + 44) = value;
			}
		}

		public int DaylightCorrection
		{
			get
			{
				return *((int*)m_con_common + 45);
			}
			set
			{
				*((int*)m_con_common + 45) = value;
			}
		}

		/// <summary>
		/// Timezone jumps to word 62 (byte 248); no property in this class touches words 46 to 61.
		/// </summary>
		public int Timezone
		{
			get
			{
				return *((int*)m_con_common + 62);
			}
			set
			{
				*((int*)m_con_common + 62) = value;
			}
		}

		public int MinClient
		{
			get
			{
				return *((int*)m_con_common + 79);
			}
			set
			{
				*((int*)m_con_common + 79) = value;
			}
		}

		public int MinAPI
		{
			get
			{
				return *((int*)m_con_common + 80);
			}
			set
			{
				*((int*)m_con_common + 80) = value;
			}
		}

		public uint FeederTimeout
		{
			get
			{
				return (uint)(*((int*)m_con_common + 81));
			}
			set
			{
				*((int*)m_con_common + 81) = (int) value;
			}
		}

		public int KeepEmails
		{
			get
			{
				return *((int*)m_con_common + 82);
			}
			set
			{
				*((int*)m_con_common + 82) = value;
			}
		}

		public int Endhour
		{
			get
			{
				return *((int*)m_con_common + 83);
			}
			set
			{
				*((int*)m_con_common + 83) = value;
			}
		}

		public int Endminute
		{
			get
			{
				return *((int*)m_con_common + 84);
			}
			set
			{
				*((int*)m_con_common + 84) = value;
			}
		}

		public int OptimizationTime
		{
			get
			{
				return *((int*)m_con_common + 85);
			}
			set
			{
				*((int*)m_con_common + 85) = value;
			}
		}

		public int OptimizationLasttime
		{
			get
			{
				return *((int*)m_con_common + 86);
			}
			set
			{
				*((int*)m_con_common + 86) = value;
			}
		}

		public int OptimizationCounter
		{
			get
			{
				return *((int*)m_con_common + 87);
			}
			set
			{
				*((int*)m_con_common + 87) = value;
			}
		}

		public int AntiFlood
		{
			get
			{
				return *((int*)m_con_common + 96);
			}
			set
			{
				*((int*)m_con_common + 96) = value;
			}
		}

		public int FloodControl
		{
			get
			{
				return *((int*)m_con_common + 97);
			}
			set
			{
				*((int*)m_con_common + 97) = value;
			}
		}

		public LiveUpdateMode LiveupdateMode
		{
			get
			{
				return (LiveUpdateMode) (*((int*)m_con_common + 98));
			}
			set
			{
				*((int*)m_con_common + 98) = (int) value;
			}
		}

		public int LastOrder
		{
			get
			{
				return *((int*)m_con_common + 99);
			}
			set
			{
				*((int*)m_con_common + 99) = value;
			}
		}

		public int LastLogin
		{
			get
			{
				return *((int*)m_con_common + 100);
			}
			set
			{
				*((int*)m_con_common + 100) = value;
			}
		}

		public int LostLogin
		{
			get
			{
				return *((int*)m_con_common + 101);
			}
			set
			{
				*((int*)m_con_common + 101) = value;
			}
		}

		public int RolloversMode
		{
			get
			{
				return *((int*)m_con_common + 102);
			}
			set
			{
				*((int*)m_con_common + 102) = value;
			}
		}

		public DateTime OvernightLastDay
		{
			get
			{
				// Stored as a 32-bit value in word 295 and converted through Module1.get_datetime and
				// Module1.set_datetime. The next three dates use words 296 to 298.
				return Module1.get_datetime(*((int*)m_con_common + 295));
			}
			set
			{
				*((int*)m_con_common + 295) = Module1.set_datetime(value);
			}
		}

		public DateTime OvernightLastTime
		{
			get
			{
				return Module1.get_datetime(*((int*)m_con_common + 296));
			}
			set
			{
				*((int*)m_con_common + 296) = Module1.set_datetime(value);
			}
		}

		public DateTime OvernightPrevTime
		{
			get
			{
				return Module1.get_datetime(*((int*)m_con_common + 297));
			}
			set
			{
				*((int*)m_con_common + 297) = Module1.set_datetime(value);
			}
		}

		public DateTime OvermonthLastMonth
		{
			get
			{
				return Module1.get_datetime(*((int*)m_con_common + 298));
			}
			set
			{
				*((int*)m_con_common + 298) = Module1.set_datetime(value);
			}
		}

		/// <summary>
		/// Eight addresses sit at words 363 to 370, bytes 1452 to 1483. The getter returns a fresh
		/// copy, so editing that array changes nothing until it is assigned back. The setter reads
		/// value[0] to value[7] and ignores any extra entries. A shorter array throws
		/// IndexOutOfRangeException after the entries it does have are written.
		/// </summary>
		public uint[] BindAdresses
		{
			get
			{
				uint[] res = new uint[8];
				for(int i=0,j=363; j<371; j++, i++)
					res[i]=*((uint*)m_con_common + j);
				return res;
			}
			set
			{
				for(int i=0, j=363; j<371; j++, i++)
					*((uint*)m_con_common+j) = value[i];
			}
		}

		/// <summary>
		/// Bytes 1484 and 1486 are the two 16-bit halves of word 371, the word between BindAdresses
		/// and WebAdresses.
		/// </summary>
		public Int16 ServerVersion
		{
			get
			{
				return *((Int16*)((Byte*)m_con_common + 1484));
			}
			set
			{
				*((Int16*)((Byte*)m_con_common + 1484)) = value;
			}
		}

		public Int16 ServerBuild
		{
			get
			{
				return *((Int16*)((Byte*)m_con_common + 1486));
			}
			set
			{
				*((Int16*)((Byte*)m_con_common + 1486)) = value;
			}
		}

		/// <summary>
		/// Follows the same copy-out and copy-in rules as BindAdresses, over words 372 to 379
		/// (bytes 1488 to 1519).
		/// </summary>
		public uint[] WebAdresses
		{
			get
			{
				uint[] res = new uint[8];
				for (int i=0,j=372; j<380; j++,i++)
					res[i] = *((uint*)m_con_common+j);
				return res;
			}
			set
			{
				for(int i=0,j=372; j<380; j++, i++)
					*((uint*)m_con_common+j) = value[i];
			}
		}

		/// <summary>
		/// Word 380 (byte 1520) directly follows the last WebAdresses entry.
		/// </summary>
		public StatementModeType StatementMode
		{
			get
			{
				return (StatementModeType) (*((int*)m_con_common + 380));
			}
			set
			{
				*((int*)m_con_common + 380) = (int) value;
			}
		}

		public MonthlyStatementModeType MonthlyStateMode
		{
			get
			{
				return (MonthlyStatementModeType) (*((int*)m_con_common + 381));
			}
			set
			{
				*((int*)m_con_common + 381) = (int) value;
			}
		}

		public int Keepticks
		{
			get
			{
				return *((int*)m_con_common + 382);
			}
			set
			{
				*((int*)m_con_common + 382) = value;
			}
		}

		public int StatementWeekend
		{
			get
			{
				return *((int*)m_con_common + 383);
			}
			set
			{
				*((int*)m_con_common + 383) = value;
			}
		}

		/// <summary>
		/// Called from Dispose(true). Afterwards the pointer is null, so ToAPI returns null and
		/// every property dereferences null.
		/// </summary>
		private void ReleaseNative()
		{
			Module1.delete(m_con_common);
			m_con_common = (MT4.ConCommon*)0;
		}

		/// <summary>
		/// Returns the live pointer, not a copy; the record stays owned by this wrapper and the
		/// pointer is invalid once Dispose has run.
		/// </summary>
		public MT4.ConCommon* ToAPI()
		{
			return m_con_common;
		}

		private void ReleaseNativeFinal()
		{
			Module1.delete(m_con_common);
			m_con_common = (MT4.ConCommon*)0;
		}
		MT4.ConCommon *m_con_common;
	}
}
