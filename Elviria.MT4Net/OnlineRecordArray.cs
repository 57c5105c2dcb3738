/*
 * Presents a native block of online-user records as an indexable, enumerable collection of
 * OnlineRecord wrappers. Each access builds a fresh non-owning wrapper at the base pointer plus
 * the index, so element wrappers free nothing. The whole block is released only by this object's
 * Dispose, through Module1.delete_array. Enumeration goes through the same bounds-checked indexer.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Collections;
using MT4.Data;


namespace Elviria.MT4Net
{			
	public unsafe class OnlineRecordArray : System.Collections.Generic.IEnumerable<OnlineRecord>, IDisposable
	{
		public virtual System.Collections.Generic.IEnumerator<OnlineRecord> GetEnumerator()
		{
			return new OnlineRecordEnumerator(this);
		}
		
		public virtual System.Collections.IEnumerator EnumerableEnumerator()
		{
			return GetEnumerator();
		}
		
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return this.EnumerableEnumerator();
		}
		

		public OnlineRecord this[System.Int32 i]
		{	
			get 
			{ 
				// Valid indexes run from 0 to Length - 1. With a size of 3, index 2 yields the
				// record at base + 2, while index 3 or -1 throws.
				if(i < m_array_size && i >= 0)
				{
					return new OnlineRecord(m_online_record_array + i, false);
				}
				throw new IndexOutOfRangeException();
			}
		}
		
		private class OnlineRecordEnumerator : IEnumerator<OnlineRecord>
		{			
			private OnlineRecordArray m_infos;
			private System.Int32 m_index;
			public OnlineRecordEnumerator(OnlineRecordArray infos)
			{
				m_infos = infos;
				m_index = -1;
			}
			
			[return: MarshalAsAttribute(UnmanagedType.U1)] 
			public virtual System.Boolean MoveNext()
			{
				// Starting from -1, the first call moves to 0. MoveNext returns false once the
				// index reaches Length, so an empty array yields nothing.
				m_index++;
				return m_index < m_infos.Length;
			}
				
			OnlineRecord IEnumerator<OnlineRecord>.Current
			{
				// If Current is read before the first MoveNext or after the end, the index is out
				// of range and the indexer throws.
				get { return m_infos[m_index]; }
			}
				
				
			public Object Current
			{
					get { return ((IEnumerator<OnlineRecord>)this).Current; }
			}

			public virtual void Reset()
			{
				m_index = -1;
			}
			
			/// <summary>
			/// Frees nothing, because the enumerator holds only a reference to the array.
			/// </summary>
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
		
		private MT4.OnlineRecord* m_online_record_array;
		private System.Int32 m_array_size;
		public OnlineRecordArray()
		{
			m_online_record_array = null;
			m_array_size = 0;
		}
		
		private void Delete()
		{
			// Any OnlineRecord taken from the indexer points into this block and must not be used
			// after it is freed.
			Elviria.MT4Net.Module1.delete_array(m_online_record_array);
			m_online_record_array = null;
		}
		
		private void InternalDelete()
		{
			Elviria.MT4Net.Module1.delete_array(m_online_record_array);
			m_online_record_array = null;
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
