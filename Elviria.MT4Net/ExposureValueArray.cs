/*
 * Presents a native block of MT4.ExposureValue records, m_array_size long, as an enumerable of
 * ExposureValue wrappers. The indexer checks bounds and then wraps a pointer offset from the base.
 * Each access therefore builds a new wrapper over the shared memory rather than a copy. The nested
 * enumerator walks indices 0 to Length-1 through that indexer. Dispose calls Dispose through the
 * base pointer and then clears it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using MT4;
using System.Runtime.ExceptionServices;

namespace Elviria.MT4Net
{
	public class ExposureValueArray : IEnumerable<ExposureValue>, IDisposable
	{
		/// <summary>
		/// Base pointer of the block; it is null for an array built by the parameterless
		/// constructor.
		/// </summary>
		unsafe MT4.ExposureValue* m_exposure_value_array;
		/// <summary>
		/// Element count, which the indexer and the enumerator use as the exclusive upper bound.
		/// </summary>
		int m_array_size;


		public virtual IEnumerator<ExposureValue> GetEnumerator()
		{
			unsafe { return new ExposureValueEnumerator(this); }
		}
		public virtual System.Collections.IEnumerator EnumerableEnumerator()
		{
			unsafe { return GetEnumerator(); }
		}
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			unsafe { return EnumerableEnumerator(); }
		}



		/// <summary>
		/// Offsets count whole records, not bytes. With Length 3, index 2 wraps base+2, while 3 or
		/// -1 throws IndexOutOfRangeException.
		/// </summary>
		public unsafe ExposureValue this[int i]
		{
			get 
			{
				if (i >= m_array_size || i < 0)
					throw new IndexOutOfRangeException();
				return new ExposureValue(m_exposure_value_array + i); 
			}
		}
		public int Length
		{
			get { return m_array_size; }
		}

		/// <summary>
		/// Starts empty: with Length 0, enumeration yields nothing and every index throws.
		/// </summary>
		public unsafe ExposureValueArray()
		{
			m_exposure_value_array = null;
			m_array_size = 0;
		}
		
		private class ExposureValueEnumerator : IEnumerator<ExposureValue>
		{
			ExposureValueArray m_infos;
			int m_index;

			public ExposureValueEnumerator(ExposureValueArray infos)
			{
				m_infos = infos;
				// Starts before the first element, so MoveNext must run before Current; reading
				// Current at -1 makes the indexer throw.
				m_index = -1;
			}
			public virtual bool MoveNext()
			{
				// Increments before testing, so once past the end Current throws
				// IndexOutOfRangeException.
				m_index++;
				return m_index < m_infos.Length;
			}
			ExposureValue IEnumerator<ExposureValue>.Current
			{
				get { return m_infos[m_index]; }
			}
			public Object Current
			{
				get { return ((IEnumerator<ExposureValue>)this).Current; }
			}
			public virtual void Reset()
			{
				m_index = -1;
			}

			protected virtual void Dispose([MarshalAs(UnmanagedType.U1)]bool disposing)
			{
			}

			public void Dispose()
			{
				Dispose(true);
				GC.SuppressFinalize(this);
			}
		}

		unsafe private void destruct()
		{
			if (m_exposure_value_array != null)
				m_exposure_value_array->Dispose();
			m_exposure_value_array = null;
		}

		unsafe private void release()
		{
			if (m_exposure_value_array != null)
				m_exposure_value_array->Dispose();
			m_exposure_value_array = null;
		}

		/// <summary>
		/// Either branch disposes through the base pointer and sets it to null, so repeated calls
		/// do nothing.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		protected unsafe virtual void Dispose([MarshalAs(UnmanagedType.U1)]bool disposing)
		{
			if (disposing)
				destruct();
			else
				release();
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
