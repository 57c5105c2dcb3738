/*
 * Turns a native block of server-log records into a collection that can be indexed or looped over.
 * Each access creates a fresh ServerLog that only views its slot and never owns it. The nested
 * enumerator keeps just an index and defers to the indexer, which rejects anything outside 0 to
 * Length-1. The block itself is released as a whole by Dispose through Module1.delete_array.
 */
using System;
using System.Collections.Generic;

namespace Elviria.MT4Net
{
	public unsafe class  ServerLogArray: IEnumerable<ServerLog>, IDisposable
	{
		unsafe class ServerLogEnumerator : IEnumerator<ServerLog>
		{
			public ServerLogEnumerator(ServerLogArray infos)
			{
				m_infos = infos;
				m_index = -1;
			}
			
			public virtual bool MoveNext()
			{
				m_index++;
				// Length is read on every step. With zero elements the first call returns false
				// and no item is produced.
				return m_index < m_infos.Length;
			}

			ServerLog IEnumerator<ServerLog>.Current {
				get { return m_infos[m_index]; }
			}

			public Object Current {
				get { return ((IEnumerator<ServerLog>)this).Current; }
			}
			
			public virtual void Reset()
			{
				m_index = -1;
			}

			protected virtual void Dispose(bool disposing)
			{
			}
			
			public void Dispose()
			{
				Dispose(true);
				GC.SuppressFinalize(this);
			}
			
			ServerLogArray m_infos;
			int            m_index;

		}

		public virtual IEnumerator<ServerLog> GetEnumerator()
		{ 
			return new ServerLogArray.ServerLogEnumerator(this); 
		}
		public virtual System.Collections.IEnumerator EnumerableEnumerator()
		{
			return GetEnumerator();
		}
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return this.EnumerableEnumerator();
		} 

		public ServerLog this[int i]
		{
			get {
				if (i < m_array_size && i >= 0)
					return new ServerLog(m_server_log_array+i, false);
				throw new IndexOutOfRangeException();
			}
		}
  
		public int Length 
		{
			get { return m_array_size; }
		}

		public ServerLogArray()
		{
			m_server_log_array = (MT4.ServerLog*)0;
			m_array_size = 0;
		}

		private void ReleaseNative()
		{
			Module1.delete_array(m_server_log_array);
			m_server_log_array = (MT4.ServerLog*)0;
		}

		private void ReleaseNativeFinal()
		{
			Module1.delete_array(m_server_log_array);
			m_server_log_array = (MT4.ServerLog*)0;
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
				ReleaseNative();
			else {
				ReleaseNativeFinal();
			}
		}
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		MT4.ServerLog *m_server_log_array;
		int                     m_array_size;
	}
}
