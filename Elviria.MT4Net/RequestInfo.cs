/*
 * Views a native request record through a pointer and reads or writes each field in place. The
 * layout is: Id at byte 0, a signed status byte at 4, Time, Manager and Login in words 2 to 4,
 * four doubles from byte 40 to 71, and a trade transaction embedded at byte 72. Whether Dispose
 * frees the memory depends on the owner flag given at construction.
 */
using System;
using Elviria.MT4Net;

namespace Elviria.MT4Net
{
	public unsafe class  RequestInfo: IDisposable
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

		public int Id {
			get {
				return *((int*)this.m_request_info);
			}
			set {
				*((int*)this.m_request_info) = value;
			}
		}

		public SByte Status {
			get {
				return *((SByte*)this.m_request_info + 4);
			}
			set {
				*((SByte*)this.m_request_info + 4) = value;
			}
		}

		public DateTime Time {
			get {
				return Module1.get_datetime(*((int*)((uint*)this.m_request_info + 2)));
			}
			set {
				*((int*)((uint*)this.m_request_info + 2)) = Module1.set_datetime(value);
			}
		}

		public int Manager {
			get {
				return *((int*)((uint*)this.m_request_info + 3));
			}
			set {
				*((int*)((uint*)this.m_request_info + 3)) = value;
			}
		}

		public int Login {
			get {
				return *((int*)((uint*)this.m_request_info + 4));
			}
			set {
				*((int*)((uint*)this.m_request_info + 4)) = value;
			}
		}

		public Double Balance {
			get {
				return *(double*)((Byte*)this.m_request_info + 40);
			}
			set {
				*(double*)((Byte*)this.m_request_info + 40) = value;
			}
		}

		public Double Credit {
			get {
				return *(double*)((Byte*)this.m_request_info + 48);
			}
			set {
				*(double*)((Byte*)this.m_request_info + 48) = value;
			}
		}

		public Double Bid {
			get {
				return *(double*)((Byte*)this.m_request_info + 56);
			}
			set {
				*(double*)((Byte*)this.m_request_info + 56) = value;
			}
		}

		public Double Ask {
			get {
				return *(double*)((Byte*)this.m_request_info + 64);
			}
			set {
				*(double*)((Byte*)this.m_request_info + 64) = value;
			}
		}

		/// <summary>
		/// Each read builds a new wrapper around the embedded transaction at byte 72. That wrapper
		/// points into this record, so it is usable only while this record's memory is.
		/// </summary>
		public TradeTransInfo Trade {
			get {
				return new TradeTransInfo((MT4.TradeTransInfo*)((Byte*)this.m_request_info + 72));
			}
		}

		/// <summary>
		/// Frees the memory only for an owning wrapper. The pointer is zeroed either way, so a
		/// non-owning wrapper detaches without touching the array it came from.
		/// </summary>
		private void  ReleaseNative()
		{
			if (m_owner)
				Module1.delete(m_request_info);
			m_request_info = (MT4.RequestInfo*)0;
		}

		private void  ReleaseNativeFinal()
		{
			if (m_owner)
				Module1.delete(m_request_info);
			m_request_info = (MT4.RequestInfo*)0;
		}
		MT4.RequestInfo *m_request_info;

		/// <summary>False for a wrapper over memory that an array or the record that holds it owns; it frees nothing.</summary>
		private bool m_owner;

		/// <summary>
		/// Takes the pointer as is, with no copy. owner defaults to true, and the array indexers
		/// pass false.
		/// </summary>
		public unsafe RequestInfo(MT4.RequestInfo* record, bool owner = true)
		{
			m_request_info = record;
			m_owner = owner;
		}
	}
}
