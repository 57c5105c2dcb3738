using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace Elviria.MT4Net
{
	/// <summary>
	/// The MT4.TradeRecord array wrapper.
	/// </summary>
	public unsafe class TradeRecordArray : IEnumerable<TradeRecord>, IDisposable
	{
		/// <summary>
		/// Points at the first element of a native array. It is null until set and is cleared once
		/// the array is freed.
		/// </summary>
		private MT4.TradeRecord* m_trade_record_array;

		public unsafe TradeRecordArray(MT4.TradeRecord* array, int size)
		{
			m_trade_record_array = array;
			m_array_size = size;
		}
		/// <summary>
		/// Number of elements behind the pointer. The indexer bounds every access by this count.
		/// </summary>
		private int m_array_size;

		/// <summary>
		/// The enumerator.
		/// </summary>
		private class TradeRecordEnumerator : IEnumerator<TradeRecord>
		{
			private TradeRecordArray m_infos;
			private int m_index;

			/// <summary>
			/// C-tor.
			/// </summary>
			public TradeRecordEnumerator(TradeRecordArray infos)
			{
				m_infos = infos;
				// Starts one before the first element, so Current is only meaningful after
				// MoveNext has returned true.
				m_index = -1;
			}

			#region IEnumerator<TradeRecord> Members

			/// <summary>
			/// The Current element (generic).
			/// </summary>
			TradeRecord IEnumerator<TradeRecord>.Current
			{
				// Each read builds a new wrapper over the same native element rather than caching
				// one.
				get { return m_infos[m_index]; }
			}

			#endregion

			#region IEnumerator Members

			/// <summary>
			/// The Current element.
			/// </summary>
			public object Current
			{
				get { return ((IEnumerator<TradeRecord>)this).Current; }
			}

			/// <summary>
			/// Move the iterator.
			/// </summary>
			[return: MarshalAs(UnmanagedType.U1)]
			public virtual bool MoveNext()
			{
				// The index advances even past the end. With Length 0 the first call moves to 0
				// and returns false.
				m_index++;
				return m_index < m_infos.Length;
			}

			/// <summary>
			/// Reset the iterator.
			/// </summary>
			public virtual void Reset()
			{
				// Rewinds to the same position the constructor sets, so enumeration restarts from
				// element 0.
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
		public virtual IEnumerator<TradeRecord> GetEnumerator()
		{
			return new TradeRecordEnumerator(this);
		}

		/// <summary>
		/// Get the iterator.
		/// </summary>
		public virtual IEnumerator EnumerableEnumerator()
		{
			// The non-generic path goes through the generic enumerator, so both enumerations yield
			// the same elements in the same order.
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
		public TradeRecord this[int i]
		{
			get
			{
				// Both bounds are checked, so index -1 before the first MoveNext and index Length
				// after the last one throw instead of reading outside the native array.
				if (i < m_array_size && i >= 0)
				{
					// Pointer arithmetic steps by whole structures, so i = 2 addresses the third
					// record. The wrapper is handed an address inside this array.
					return new TradeRecord(m_trade_record_array + i, false);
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
		~TradeRecordArray()
		{
			Dispose(true);
		}

		/// <summary>
		/// C-tor.
		/// </summary>
		public TradeRecordArray()
		{
			m_trade_record_array = null;
			m_array_size = 0;
		}

		/// <summary>
		/// Free the native array.
		/// </summary>
		private void Release()
		{
			API.WrapperDeleteArray(m_trade_record_array);
			// Cleared so the object no longer holds the address of memory that has been freed.
			m_trade_record_array = null;
		}

		/// <summary>
		/// Free the native array on finalization.
		/// </summary>
		private void Destroy()
		{
			API.WrapperDeleteArray(m_trade_record_array);
			m_trade_record_array = null;
		}

		/// <summary>
		/// Dispose of the resources correctly.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			// Both branches free the same native array with the same call.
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
			// Suppressing finalization after an explicit Dispose keeps the array from being freed
			// a second time by the finalizer.
			GC.SuppressFinalize(this);
		}
	}
}
