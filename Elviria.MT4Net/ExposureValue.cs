/*
 * Wraps a pointer to a native MT4.ExposureValue record and exposes its Clients and Coverage fields
 * as read/write properties that go straight through the pointer, so any write changes the native
 * record itself. Dispose calls Dispose on the native record and clears the pointer, so the
 * properties and ToString must not be used afterwards.
 */
using System;
using System.Runtime.InteropServices;
using MT4;
using System.Runtime.ExceptionServices;

namespace Elviria.MT4Net
{
	public partial class ExposureValue : IDisposable
	{
		unsafe MT4.ExposureValue*  m_exposure_value;

		/// <summary>
		/// Stores the pointer as given, without copying the record, so the memory it points to must
		/// outlive this wrapper.
		/// </summary>
		public unsafe ExposureValue(MT4.ExposureValue* record)
		{
			m_exposure_value = record;
		}


		public double Clients
		{
			get { unsafe { return m_exposure_value->Clients; } }
			set { unsafe { m_exposure_value->Clients = value; } }
		}
		public double Coverage
		{
			get { unsafe { return m_exposure_value->Coverage; } }
			set { unsafe { m_exposure_value->Coverage = value; } }
		}
		public override string ToString()
		{
			unsafe { return String.Format("Currency: {0}, Clients: {1}, Coverage: {2}", Currency, m_exposure_value->Clients, m_exposure_value->Coverage); }
		}


		unsafe private void Destruct()
		{
			if (m_exposure_value != null)
				m_exposure_value->Dispose();
			m_exposure_value = null;
		}
		/// <summary>
		/// Returns the same pointer that the wrapper holds, which is null once Dispose has run.
		/// </summary>
		unsafe public MT4.ExposureValue* ToAPI()
		{
			return m_exposure_value;
		}
		unsafe private void Release()
		{
			if (m_exposure_value != null)
				m_exposure_value->Dispose();
			m_exposure_value = null;
		}

		/// <summary>
		/// Both branches dispose the native record and set the pointer to null, so a second Dispose
		/// call does nothing.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		protected unsafe virtual void Dispose([MarshalAs(UnmanagedType.U1)]bool disposing)
		{
			if (disposing)
				Destruct();
			else
				Release();
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
