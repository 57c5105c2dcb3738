/*
 * Presents a native block of price bars as an indexable, enumerable collection of RateInfo
 * wrappers. Each index produces a new non-owning wrapper over base + i, and the enumerator walks
 * indexes 0 to Length - 1 through that same indexer. Only this object's Dispose frees the block,
 * with Module1.delete_array.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Collections;
using MT4.Data;


namespace Elviria.MT4Net
{			
	public unsafe class RateInfoArray : System.Collections.Generic.IEnumerable<RateInfo>, IDisposable
	{
		public virtual System.Collections.Generic.IEnumerator<RateInfo> GetEnumerator()
		{
			return new RateInfoEnumerator(this);
		}
		
		public virtual System.Collections.IEnumerator EnumerableEnumerator()
		{
			return GetEnumerator();
		}
		
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return this.EnumerableEnumerator();
		}
		

		public RateInfo this[System.Int32 i]
		{	
			get 
			{ 
				// Indexes are checked against both ends. With a size of 4, i = 3 is the last bar,
				// and i = 4 throws IndexOutOfRangeException.
				if(i < m_array_size && i >= 0)
				{
					return new RateInfo(m_rate_info_array + i, false);
				}
				throw new IndexOutOfRangeException();
			}
		}
		
		private class RateInfoEnumerator : IEnumerator<RateInfo>
		{			
			private RateInfoArray m_infos;
			private System.Int32 m_index;
			public RateInfoEnumerator(RateInfoArray infos)
			{
				m_infos = infos;
				m_index = -1;
			}
			
			[return: MarshalAsAttribute(UnmanagedType.U1)] 
			public virtual System.Boolean MoveNext()
			{
				// The index is advanced before it is compared, so the first call from -1 checks
				// index 0 against Length.
				m_index++;
				return m_index < m_infos.Length;
			}
				
			RateInfo IEnumerator<RateInfo>.Current
			{
				// Each read builds a new wrapper, so two reads give distinct objects over the same
				// bar.
				get { return m_infos[m_index]; }
			}
				
				
			public Object Current
			{
					get { return ((IEnumerator<RateInfo>)this).Current; }
			}

			public virtual void Reset()
			{
				// Returning to -1 makes the next MoveNext start again at index 0.
				m_index = -1;
			}
			
			protected virtual void Dispose([MarshalAsAttribute(UnmanagedType.U1)] bool bDisposing)
			{
			}
			
			public void Dispose()
			{
				Dispose(true); 
				GC.SuppressFinalize(this);
			}
		}


		public int Length {
			get { return m_array_size; }
		}
		
		private MT4.RateInfo* m_rate_info_array;
		private System.Int32 m_array_size;
		public RateInfoArray()
		{
			m_rate_info_array = null;
			m_array_size = 0;
		}
		
		private void Delete()
		{
			// Wrappers from the indexer point into this block and are invalid once it is freed.
			Elviria.MT4Net.Module1.delete_array(m_rate_info_array);
			m_rate_info_array = null;
		}
		
		private void InternalDelete()
		{
			Elviria.MT4Net.Module1.delete_array(m_rate_info_array);
			m_rate_info_array = null;
		}
		
		[System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions] protected virtual void Dispose([MarshalAsAttribute(UnmanagedType.U1)] bool bDisposing)
		{
			if(bDisposing)
				Delete();
			else
				InternalDelete();
		}

		public void Dispose()
		{
			Dispose(true); 
			GC.SuppressFinalize(this);
		}
	}
}
