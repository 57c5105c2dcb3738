/*
 * Presents a native block of PluginCfg records, together with a count, as an indexable and
 * enumerable collection. The indexer and the nested enumerator each hand out fresh non-owning
 * PluginCfg wrappers that point into the block. The array itself holds the block and passes it to
 * delete_array on disposal, after which those element wrappers must not be used.
 */
using MT4;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using static Elviria.MT4Net.Module1;
namespace Elviria.MT4Net
{
	public class PluginCfgArray : IEnumerable<PluginCfg>, IDisposable
	{
		private class PluginCfgEnumerator : IEnumerator<PluginCfg>
		{
			private PluginCfgArray m_infos;
			private int m_index;

			public PluginCfgEnumerator(PluginCfgArray infos)
			{
				m_infos = infos;
				m_index = -1;
			}

			public virtual bool MoveNext()
			{
				m_index++;
				// The index starts at -1, so the first call moves to 0. With Length 3 it returns
				// true for 0, 1 and 2, and false at 3.
				return m_index < m_infos.Length;
			}

			PluginCfg IEnumerator<PluginCfg>.Current
			{
				get
				{
					// Each read builds a new wrapper. Reading before the first MoveNext or after
					// the end goes through the indexer's range check and throws
					// IndexOutOfRangeException.
					return (m_infos[m_index]);
				}
			}

			object IEnumerator.Current
			{
				get
				{
					return (((IEnumerator<PluginCfg>)this).Current);
				}
			}

			public virtual void Reset()
			{
				m_index = -1;
			}

			protected virtual void Dispose(bool disposing)
			{
			}

			/// <summary>Dispose the wrapper</summary>
			public void Dispose()
			{
				Dispose(true);
				System.GC.SuppressFinalize(this);
			}
		}

		private unsafe MT4.PluginCfg* m_config_array = null;

		public unsafe PluginCfgArray(MT4.PluginCfg* array, int size)
		{
			m_config_array = array;
			m_config_array_size = size;
		}
		private int m_config_array_size;
		public virtual IEnumerator<PluginCfg> GetEnumerator()
		{
			return (new PluginCfgEnumerator(this));
		}

		public virtual IEnumerator EnumerableEnumerator()
		{
			return (GetEnumerator());
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return (EnumerableEnumerator());
		}

		public unsafe PluginCfg this[int i] 
		{
			get
			{
				if ((i >= m_config_array_size | i < 0)) {
					throw new IndexOutOfRangeException();
				}
				// Pointer arithmetic steps by whole records, so i = 2 gives the start address plus
				// 2 * sizeof(MT4.PluginCfg).
				return new PluginCfg(m_config_array + i, false);
			}
		}

		public int Length
		{
			get
			{
				return m_config_array_size;
			}
		}

		public unsafe PluginCfgArray()
		{
			m_config_array = null;
			m_config_array_size = 0;
		}

		[HandleProcessCorruptedStateExceptions]
		protected virtual unsafe void Dispose(bool disposing)
		{
			if (disposing) {
				delete_array(m_config_array);
				m_config_array = null;
				m_config_array_size = 0;
			}
			else {
				delete_array(m_config_array);
				m_config_array = null;
				m_config_array_size = 0;
			}
		}

		/// <summary>Dispose the wrapper</summary>
		public void Dispose() 
		{
			Dispose(true);
			System.GC.SuppressFinalize(this);
		}

		public unsafe MT4.PluginCfg* ToAPI()
		{
			return m_config_array;
		}

		~PluginCfgArray()
		{
			Dispose(false);
		}
	}
}
