using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace Elviria.MT4Net
{
	/// <summary>
	/// The MT4.ConGroupMargin array wrapper.
	/// </summary>
	public unsafe class GroupMarginArray : IEnumerable<GroupMargin>, IDisposable
	{
		/// <summary>
		/// Start of a native array of group margin structures. It is null until set.
		/// </summary>
		private MT4.ConGroupMargin* m_group_margin_array;

		/// <summary>False for a wrapper over memory that the record that holds it owns; it frees nothing.</summary>
		private bool m_owner;

		public unsafe GroupMarginArray(MT4.ConGroupMargin* array, int size, bool owner = true)
		{
			m_group_margin_array = array;
			m_owner = owner;
			m_array_size = size;
		}
		/// <summary>
		/// Count used to bound indexing and enumeration.
		/// </summary>
		private int m_array_size;

		/// <summary>
		/// The enumerator.
		/// </summary>
		private class GroupMarginEnumerator : IEnumerator<GroupMargin>
		{
			private GroupMarginArray m_infos;
			private int m_index;

			/// <summary>
			/// C-tor.
			/// </summary>
			public GroupMarginEnumerator(GroupMarginArray infos)
			{
				m_infos = infos;
				// Positioned before the first element until MoveNext is called.
				m_index = -1;
			}

			#region IEnumerator<GroupMargin> Members

			/// <summary>
			/// The Current element (generic).
			/// </summary>
			GroupMargin IEnumerator<GroupMargin>.Current
			{
				// Builds a new wrapper for each read.
				get { return m_infos[m_index]; }
			}

			#endregion

			#region IEnumerator Members

			/// <summary>
			/// The Current element.
			/// </summary>
			public object Current
			{
				get { return ((IEnumerator<GroupMargin>)this).Current; }
			}

			/// <summary>
			/// Move the iterator.
			/// </summary>
			[return: MarshalAs(UnmanagedType.U1)]
			public virtual bool MoveNext()
			{
				// With Length 0 the first call already returns false.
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
		public virtual IEnumerator<GroupMargin> GetEnumerator()
		{
			return new GroupMarginEnumerator(this);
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
		public GroupMargin this[int i]
		{
			get
			{
				// Both ends are checked, so indexes -1 and Length throw instead of reading native
				// memory.
				if (i < m_array_size && i >= 0)
				{
					// The offset is in whole structures, so i = 3 addresses the fourth margin
					// entry.
					return new GroupMargin(m_group_margin_array + i, false);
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
		~GroupMarginArray()
		{
			Dispose(true);
		}

		/// <summary>
		/// C-tor.
		/// </summary>
		public GroupMarginArray()
		{
			m_group_margin_array = null;
			m_array_size = 0;
		}

		/// <summary>
		/// Free the native array.
		/// </summary>
		private void Release()
		{
			if (m_owner)
				API.WrapperDeleteArray(m_group_margin_array);
			// Cleared after the free so the stale address is not retained.
			m_group_margin_array = null;
		}

		/// <summary>
		/// Free the native array on finalization.
		/// </summary>
		private void Destroy()
		{
			if (m_owner)
				API.WrapperDeleteArray(m_group_margin_array);
			m_group_margin_array = null;
		}

		/// <summary>
		/// Dispose of the resources correctly.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			// Both branches free the same array.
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
			// Suppressing finalization avoids freeing the array twice.
			GC.SuppressFinalize(this);
		}
	}
}
