/*
 * Maps a native trade-transaction record onto properties that read and write it in place through a
 * pointer. It uses byte offsets for the 8-bit, 16-bit and double fields and word indexes for the
 * 32-bit ones. ToString reads the same offsets directly and formats them, together with Symbol and
 * Comment, into one line. The constructor adopts the caller's pointer, and Dispose passes that
 * same pointer to Module1.delete.
 */
using System;

namespace Elviria.MT4Net
{
	public unsafe partial class  TradeTransInfo: IDisposable
	{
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
		/// Byte 0. The setter truncates the enum to 8 bits and the getter reads the byte back
		/// unsigned, so values 0 to 255 survive a round trip.
		/// </summary>
		public TradeTransactionType Type {
			get {
				return (TradeTransactionType)(*((byte*)this.m_trade_trans_info));
			}
			set {
				*((SByte*)this.m_trade_trans_info) = ((SByte)value);
			}
		}

		public SByte Reserved {
			get {
				return *((SByte*)this.m_trade_trans_info + 1);
			}
			set {
				*((SByte*)this.m_trade_trans_info + 1) = value;
			}
		}

		/// <summary>
		/// A 16-bit field at byte 2; enum values outside the Int16 range lose their upper bits when
		/// written.
		/// </summary>
		public TradeCommand Command {
			get {
				return (TradeCommand)(*((Int16*)((Byte*)this.m_trade_trans_info + 2)));
			}
			set {
				*((Int16*)((Byte*)this.m_trade_trans_info + 2)) = ((Int16)value);
			}
		}

		public int Order {
			get {
				return *((int*)((uint*)this.m_trade_trans_info + 1));
			}
			set {
				*((int*)((uint*)this.m_trade_trans_info + 1)) = value;
			}
		}

		public int OrderBy {
			get {
				return *((int*)((uint*)this.m_trade_trans_info + 2));
			}
			set {
				*((int*)((uint*)this.m_trade_trans_info + 2)) = value;
			}
		}

		public int Volume {
			get {
				return *((int*)((uint*)this.m_trade_trans_info + 6));
			}
			set {
				*((int*)((uint*)this.m_trade_trans_info + 6)) = value;
			}
		}

		/// <summary>
		/// Price, SL and TP are back-to-back doubles at bytes 28, 36 and 44. TP therefore ends at
		/// byte 51, just before IEDeviation in word 13 (byte 52).
		/// </summary>
		public Double Price {
			get {
				return *(double*)(((Byte*)this.m_trade_trans_info)+28);
			}
			set {
				*(double*)(((Byte*)this.m_trade_trans_info) + 28) = value;
			}
		}

		public Double SL {
			get {
				return *(double*)(((Byte*)this.m_trade_trans_info) + 36);
			}
			set {
				*(double*)(((Byte*)this.m_trade_trans_info) + 36) = value;
			}
		}

		public Double TP {
			get {
				return *(double*)(((Byte*)this.m_trade_trans_info) + 44);
			}
			set {
				*(double*)(((Byte*)this.m_trade_trans_info) + 44) = value;
			}
		}

		public int IEDeviation {
			get {
				return *((int*)((uint*)this.m_trade_trans_info + 13));
			}
			set {
				*((int*)((uint*)this.m_trade_trans_info + 13)) = value;
			}
		}

		public DateTime Expiration {
			get {
				// Stored as a 32-bit value in word 22 (byte 88) and converted through Module1.get_datetime
				// and Module1.set_datetime. CRC follows in word 23 (byte 92).
				return Module1.get_datetime(*((int*)((uint*)this.m_trade_trans_info + 22)));
			}
			set {
				*((int*)((uint*)this.m_trade_trans_info + 22)) = Module1.set_datetime(value);
			}
		}

		public int CRC {
			get {
				return *((int*)((uint*)this.m_trade_trans_info + 23));
			}
			set {
				*((int*)((uint*)this.m_trade_trans_info + 23)) = value;
			}
		}

		public override String ToString()
		{
			// The array order matches the {0} to {13} slots of the format string below. Adding a
			// field means changing the array size and the format string together.
			Object[] a = new Object[14];
			a[0] = (TradeTransactionType)(*((byte*)this.m_trade_trans_info));
			a[1] = *((SByte*)this.m_trade_trans_info + 1);
			a[2] = (TradeCommand)(*((Int16*)((Byte*)this.m_trade_trans_info + 2)));
			a[3] = *((int*)((uint*)this.m_trade_trans_info + 1));
			a[4] = *((int*)((uint*)this.m_trade_trans_info + 2));
			a[5] = Symbol;
			a[6] = *((int*)((uint*)this.m_trade_trans_info + 6));
			a[7] = *(double*)(((Byte*)this.m_trade_trans_info) + 28);
			a[8] = *(double*)(((Byte*)this.m_trade_trans_info) + 36);
			a[9] = *(double*)(((Byte*)this.m_trade_trans_info) + 44);
			a[10] = *((int*)((uint*)this.m_trade_trans_info + 13));
			a[11] = Comment;
			DateTime expires = Module1.get_datetime(*( (int*)((uint*)this.m_trade_trans_info + 22)));
			a[12] = expires;
			a[13] = *((int*)((uint*)this.m_trade_trans_info + 23));
			return String.Format("Type: {0}, Reserved: {1}, TradeCommand: {2}, Order: {3}, OrderBy: {4}, Symbol: {5}, Volume: {6}, Price: {7}, SL: {8}, TP: {9}, IEDeviation: {10}, Comment: {11}, Expiration: {12}, CRC: {13}", a);
		}

		private void ReleaseNative()
		{
			Module1.delete(m_trade_trans_info);
			m_trade_trans_info = (MT4.TradeTransInfo*)0;
		}

		/// <summary>
		/// Hands out the live pointer rather than a copy; it goes stale after Dispose.
		/// </summary>
		public MT4.TradeTransInfo*ToAPI()
		{
			return this.m_trade_trans_info;
		}
		void ReleaseNativeFinal()
		{
			Module1.delete(m_trade_trans_info);
			m_trade_trans_info = (MT4.TradeTransInfo*)0;
		}
		MT4.TradeTransInfo *m_trade_trans_info;

		/// <summary>
		/// Stores the given pointer without copying it, so property writes change the caller's
		/// record directly.
		/// </summary>
		public unsafe TradeTransInfo(MT4.TradeTransInfo* record)
		{
			m_trade_trans_info = record;
		}
	}
}
