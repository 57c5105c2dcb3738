using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace Elviria.MT4Net
{
	/// <summary>
	/// The MT4.ConGroup array wrapper.
	/// </summary>
	public unsafe class ConGroupArray : IEnumerable<ConGroup>, IDisposable
	{
		/// <summary>
		/// First element of a native group array. It is null until set and after freeing.
		/// </summary>
		private MT4.ConGroup* m_con_group_array;

		public unsafe ConGroupArray(MT4.ConGroup* array, int size)
		{
			m_con_group_array = array;
			m_array_size = size;
		}
		/// <summary>
		/// Count bounding every index and enumeration.
		/// </summary>
		private int m_array_size;

		/// <summary>
		/// The enumerator.
		/// </summary>
		private class ConGroupEnumerator : IEnumerator<ConGroup>
		{
			private ConGroupArray m_infos;
			private int m_index;

			/// <summary>
			/// C-tor.
			/// </summary>
			public ConGroupEnumerator(ConGroupArray infos)
			{
				m_infos = infos;
				// Starts before the first element, so MoveNext comes first.
				m_index = -1;
			}

			#region IEnumerator<ConGroup> Members

			/// <summary>
			/// The Current element (generic).
			/// </summary>
			ConGroup IEnumerator<ConGroup>.Current
			{
				// Each read yields a new wrapper over the same native group.
				get { return m_infos[m_index]; }
			}

			#endregion

			#region IEnumerator Members

			/// <summary>
			/// The Current element.
			/// </summary>
			public object Current
			{
				get { return ((IEnumerator<ConGroup>)this).Current; }
			}

			/// <summary>
			/// Move the iterator.
			/// </summary>
			[return: MarshalAs(UnmanagedType.U1)]
			public virtual bool MoveNext()
			{
				// The index moves even past the end. For Length 0 the first call returns false.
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
		public virtual IEnumerator<ConGroup> GetEnumerator()
		{
			return new ConGroupEnumerator(this);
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
		public ConGroup this[int i]
		{
			get
			{
				// Both ends are checked, so out-of-range positions throw instead of reading native
				// memory.
				if (i < m_array_size && i >= 0)
				{
					// Advances by whole group structures. Index 1 is the second group.
					return new ConGroup(m_con_group_array + i, false);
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
		~ConGroupArray()
		{
			Dispose(true);
		}

		/// <summary>
		/// C-tor.
		/// </summary>
		public ConGroupArray()
		{
			m_con_group_array = null;
			m_array_size = 0;
		}

		/// <summary>
		/// Free the native array.
		/// </summary>
		private void Release()
		{
			API.WrapperDeleteArray(m_con_group_array);
			// Cleared after freeing so no stale address remains.
			m_con_group_array = null;
		}

		/// <summary>
		/// Free the native array on finalization.
		/// </summary>
		private void Destroy()
		{
			API.WrapperDeleteArray(m_con_group_array);
			m_con_group_array = null;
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
			// Suppressing finalization avoids a second free by the finalizer.
			GC.SuppressFinalize(this);
		}
	}
}
