namespace Elviria.MT4Net
{
	public unsafe class  ServerLog: System.IDisposable
	{
		/// <summary>
		/// Only an explicit Dispose frees the native record. With disposing false, nothing is
		/// released.
		/// </summary>
		protected virtual void  Dispose(bool disposing)
		{
			if (disposing)
				ReleaseNative();
		}

		public void Dispose()
		{
			Dispose(true);
			System.GC.SuppressFinalize(this);
		}

		public int Code {
			// read
			get { return *((int*)m_server_log); } 
			// write
			set { *((int*)m_server_log) = value; } 
		}

		void ReleaseNative()
		{
			if (m_owner)
				Module1.delete(m_server_log);
			m_server_log = (MT4.ServerLog*)0;
		}

		public MT4.ServerLog *ToAPI()
		{
			return m_server_log;
		}

		MT4.ServerLog *m_server_log;

		/// <summary>False for a wrapper over memory that an array or the record that holds it owns; it frees nothing.</summary>
		private bool m_owner;

		public unsafe ServerLog(MT4.ServerLog* record, bool owner = true)
		{
			m_server_log = record;
			m_owner = owner;
		}
	}
}
