using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace Elviria.MT4Net
{
	/// <summary>
	/// The MT4.ConPluginParam array wrapper.
	/// </summary>
	public unsafe class ConPluginParamArray : IEnumerable<ConPluginParam>, IDisposable
	{
		/// <summary>
		/// First element of a native array of plugin parameter structures, or null when nothing is
		/// held.
		/// </summary>
		private MT4.ConPluginParam* m_con_plugin_params;
		/// <summary>
		/// Element count that bounds indexing and enumeration.
		/// </summary>
		private int m_array_size;

		/// <summary>
		/// The enumerator.
		/// </summary>
		private class ConPluginParamEnumerator : IEnumerator<ConPluginParam>
		{
			private ConPluginParamArray m_infos;
			private int m_index;

			/// <summary>
			/// C-tor.
			/// </summary>
			public ConPluginParamEnumerator(ConPluginParamArray infos)
			{
				m_infos = infos;
				// Begins before the first element, so MoveNext must be called before Current is
				// read.
				m_index = -1;
			}

			#region IEnumerator<ConPluginParam> Members

			/// <summary>
			/// The Current element (generic).
			/// </summary>
			ConPluginParam IEnumerator<ConPluginParam>.Current
			{
				// A fresh wrapper is created on every read of Current.
				get { return m_infos[m_index]; }
			}

			#endregion

			#region IEnumerator Members

			/// <summary>
			/// The Current element.
			/// </summary>
			public object Current
			{
				get { return ((IEnumerator<ConPluginParam>)this).Current; }
			}

			/// <summary>
			/// Move the iterator.
			/// </summary>
			[return: MarshalAs(UnmanagedType.U1)]
			public virtual bool MoveNext()
			{
				// For an empty array the first call yields index 0 and returns false, so nothing
				// is produced.
				m_index++;
				return m_index < m_infos.Length;
			}

			/// <summary>
			/// Reset the iterator.
			/// </summary>
			public virtual void Reset()
			{
				m_index = -1;
			}

			#endregion

			#region IDisposable Members

			/// <summary>
			/// Dispose of the resources.
			/// </summary>
			protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
			{
			}

			/// <summary>
			/// Dispose of the resources.
			/// </summary>
			public void Dispose()
			{
				Dispose(true);
				GC.SuppressFinalize(this);
			}

			#endregion
		}

		/// <summary>
		/// Get the iterator (generic).
		/// </summary>
		public virtual IEnumerator<ConPluginParam> GetEnumerator()
		{
			return new ConPluginParamEnumerator(this);
		}

		/// <summary>
		/// Get the iterator.
		/// </summary>
		public virtual IEnumerator EnumerableEnumerator()
		{
			return GetEnumerator();
		}

		#region IEnumerable Members

		/// <summary>
		/// Get the iterator.
		/// </summary>
		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.EnumerableEnumerator();
		}

		#endregion

		/// <summary>
		/// Get a structure by index.
		/// </summary>
		public ConPluginParam this[int i]
		{
			get
			{
				// Rejects negative indexes and indexes at or beyond the count, which covers
				// enumerator misuse before the start and after the end.
				if (i < m_array_size && i >= 0)
				{
					// The offset is counted in whole structures. Index 1 addresses the second
					// entry.
					return new ConPluginParam(m_con_plugin_params + i, false);
				}
				else
				{
					throw new IndexOutOfRangeException();
				}
			}
		}

		/// <summary>
		/// The array length.
		/// </summary>
		public int Length { get { return m_array_size; } }

		/// <summary>
		/// Destructor.
		/// </summary>
		~ConPluginParamArray()
		{
			Dispose(true);
		}

		/// <summary>
		/// C-tor.
		/// </summary>
		public ConPluginParamArray()
		{
			m_con_plugin_params = null;
			m_array_size = 0;
		}

		/// <summary>
		/// Free the native array.
		/// </summary>
		private void Release()
		{
			API.WrapperDeleteArray(m_con_plugin_params);
			// Cleared so the freed address does not stay in the object.
			m_con_plugin_params = null;
		}

		/// <summary>
		/// Free the native array on finalization.
		/// </summary>
		private void Destroy()
		{
			API.WrapperDeleteArray(m_con_plugin_params);
			m_con_plugin_params = null;
		}

		/// <summary>
		/// Dispose of the resources correctly.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			// Both paths free the array identically.
			if (disposing)
			{
				Release();
			}
			else
			{
				Destroy();
			}
		}

		/// <summary>
		/// Dispose of the resources.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			// Suppressing finalization prevents a second free from the finalizer.
			GC.SuppressFinalize(this);
		}
	}
}
