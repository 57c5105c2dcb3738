/*
 * Presents a native block of symbol summaries as an indexable, enumerable collection of
 * SymbolSummary wrappers. The indexer checks bounds and returns a new non-owning wrapper for each
 * access, and the nested enumerator steps an index from -1 through that indexer. Disposing this
 * object releases the whole block through Module1.delete_array.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Collections;
using MT4.Data;


namespace Elviria.MT4Net
{			
	public unsafe class SymbolSummaryArray : System.Collections.Generic.IEnumerable<SymbolSummary>, IDisposable
	{
		public virtual System.Collections.Generic.IEnumerator<SymbolSummary> GetEnumerator()
		{
			return new SymbolSummaryEnumerator(this);
		}
		
		public virtual System.Collections.IEnumerator EnumerableEnumerator()
		{
			return GetEnumerator();
		}
		
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return this.EnumerableEnumerator();
		}
		

		public SymbolSummary this[System.Int32 i]
		{	
			get 
			{ 
				// Accepts 0 through Length - 1. With a size of 2, i = 1 returns the second
				// summary, while i = 2 or i = -1 throws.
				if(i < m_array_size && i >= 0)
				{
					// Pointer arithmetic advances by whole structs, not bytes, so each index
					// addresses one SymbolSummary.
					return new SymbolSummary(m_symbol_summary_array + i, false);
				}
				throw new IndexOutOfRangeException();
			}
		}
		
		private class SymbolSummaryEnumerator : IEnumerator<SymbolSummary>
		{			
			private SymbolSummaryArray m_infos;
			private System.Int32 m_index;
			public SymbolSummaryEnumerator(SymbolSummaryArray infos)
			{
				m_infos = infos;
				m_index = -1;
			}
			
			[return: MarshalAsAttribute(UnmanagedType.U1)] 
			public virtual System.Boolean MoveNext()
			{
				// The first call moves from -1 to 0. The enumeration ends when the index reaches
				// Length, so zero elements means the first call returns false.
				m_index++;
				return m_index < m_infos.Length;
			}
				
			SymbolSummary IEnumerator<SymbolSummary>.Current
			{
				// Reading Current outside 0 to Length - 1 reaches the indexer's bounds check and
				// throws.
				get { return m_infos[m_index]; }
			}
				
				
			public Object Current
			{
					get { return ((IEnumerator<SymbolSummary>)this).Current; }
			}

			public virtual void Reset()
			{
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
		
		private MT4.SymbolSummary* m_symbol_summary_array;
		private System.Int32 m_array_size;
		public SymbolSummaryArray()
		{
			m_symbol_summary_array = null;
			m_array_size = 0;
		}
		
		private void Delete()
		{
			// Releases the entire block. Any SymbolSummary taken from the indexer points into it
			// and must not be used afterwards.
			Elviria.MT4Net.Module1.delete_array(m_symbol_summary_array);
			m_symbol_summary_array = null;
		}
		
		private void InternalDelete()
		{
			Elviria.MT4Net.Module1.delete_array(m_symbol_summary_array);
			m_symbol_summary_array = null;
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
