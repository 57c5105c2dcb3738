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
			Module1.delete(m_server_log);
			m_server_log = (MT4.ServerLog*)0;
		}

		public MT4.ServerLog *ToAPI()
		{
			return m_server_log;
		}

		MT4.ServerLog *m_server_log;

		public unsafe ServerLog(MT4.ServerLog* record)
		{
			m_server_log = record;
		}
	}
}
