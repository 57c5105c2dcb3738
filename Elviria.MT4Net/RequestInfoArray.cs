/*
 * Presents a native block of request records as an indexable, enumerable collection of RequestInfo
 * wrappers. The indexer checks the index against the stored size and wraps element i as a
 * non-owning view, so disposing an item never frees memory. The enumerator walks indices 0 to
 * Length-1 through that same indexer. Dispose frees the whole block through Module1.delete_array.
 */
using System;
using System.Collections.Generic;

namespace Elviria.MT4Net
{
	public unsafe class  RequestInfoArray: IEnumerable<RequestInfo>, IDisposable
	{
		class RequestInfoEnumerator : IEnumerator<RequestInfo> 
		{
			public RequestInfoEnumerator(RequestInfoArray infos)
			{
				m_infos = infos;
				// Starting at -1 makes the first MoveNext land on index 0. Reading Current before
				// that, or after MoveNext has returned false, reaches the indexer with an
				// out-of-range index and throws.
				m_index = -1;
			}
			
			public virtual bool MoveNext()
			{
				m_index++;
				return m_index < m_infos.Length;
			}

			RequestInfo IEnumerator<RequestInfo>.Current {
				get { return m_infos[m_index]; }
			}

			public Object Current {
				get { return ((IEnumerator<RequestInfo>)this).Current; }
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

			RequestInfoArray m_infos;
			int              m_index;
		}

		public virtual IEnumerator<RequestInfo> GetEnumerator()
		{ 
			return new RequestInfoArray.RequestInfoEnumerator(this); 
		}
		public virtual System.Collections.IEnumerator EnumerableEnumerator()
		{
			return GetEnumerator();
		}
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return this.EnumerableEnumerator();
		} 

		public RequestInfo this[int i]
		{
			get {
				if (i < m_array_size && i >= 0)
					return new RequestInfo(m_request_info_array+i, false);
				throw new IndexOutOfRangeException();
			}
		}
  
		public int Length 
		{
			get { return m_array_size; }
		}

		public RequestInfoArray()
		{
			m_request_info_array = (MT4.RequestInfo*)0;
			m_array_size = 0;
		}

		private void ReleaseNative()
		{
			Module1.delete_array(m_request_info_array);
			m_request_info_array = (MT4.RequestInfo*)0;
		}

		private void ReleaseNativeFinal()
		{
			Module1.delete_array(m_request_info_array);
			m_request_info_array = (MT4.RequestInfo*)0;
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

		MT4.RequestInfo *m_request_info_array;
		int                        m_array_size;
	}
}
