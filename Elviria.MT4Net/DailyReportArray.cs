using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace Elviria.MT4Net
{
	/// <summary>
	/// The MT4.DailyReport array wrapper.
	/// </summary>
	public unsafe class DailyReportArray : IEnumerable<DailyReport>, IDisposable
	{
		/// <summary>
		/// First element of a native daily report array. It is null when nothing is held.
		/// </summary>
		private MT4.DailyReport* m_daily_report_array;
		/// <summary>
		/// Count that limits indexing and enumeration.
		/// </summary>
		private int m_array_size;

		/// <summary>
		/// The enumerator.
		/// </summary>
		private class DailyReportEnumerator : IEnumerator<DailyReport>
		{
			private DailyReportArray m_infos;
			private int m_index;

			/// <summary>
			/// C-tor.
			/// </summary>
			public DailyReportEnumerator(DailyReportArray infos)
			{
				m_infos = infos;
				// Current is invalid until the first successful MoveNext.
				m_index = -1;
			}

			#region IEnumerator<DailyReport> Members

			/// <summary>
			/// The Current element (generic).
			/// </summary>
			DailyReport IEnumerator<DailyReport>.Current
			{
				// Every read of Current creates a new wrapper over the element.
				get { return m_infos[m_index]; }
			}

			#endregion

			#region IEnumerator Members

			/// <summary>
			/// The Current element.
			/// </summary>
			public object Current
			{
				get { return ((IEnumerator<DailyReport>)this).Current; }
			}

			/// <summary>
			/// Move the iterator.
			/// </summary>
			[return: MarshalAs(UnmanagedType.U1)]
			public virtual bool MoveNext()
			{
				// An empty array gives index 0 and false on the first call.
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
		public virtual IEnumerator<DailyReport> GetEnumerator()
		{
			return new DailyReportEnumerator(this);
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
		public DailyReport this[int i]
		{
			get
			{
				// Both bounds are enforced, so out-of-range enumerator positions throw instead of
				// reading outside the array.
				if (i < m_array_size && i >= 0)
				{
					// Steps in whole structures. Index 0 is the first report.
					return new DailyReport(m_daily_report_array + i, false);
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
		~DailyReportArray()
		{
			Dispose(true);
		}

		/// <summary>
		/// C-tor.
		/// </summary>
		public DailyReportArray()
		{
			m_daily_report_array = null;
			m_array_size = 0;
		}

		/// <summary>
		/// Free the native array.
		/// </summary>
		private void Release()
		{
			API.WrapperDeleteArray(m_daily_report_array);
			// Cleared after the free so the address is not retained.
			m_daily_report_array = null;
		}

		/// <summary>
		/// Free the native array on finalization.
		/// </summary>
		private void Destroy()
		{
			API.WrapperDeleteArray(m_daily_report_array);
			m_daily_report_array = null;
		}

		/// <summary>
		/// Dispose of the resources correctly.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			// Both paths perform the same release.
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
			// Suppressing finalization stops a second release by the finalizer.
			GC.SuppressFinalize(this);
		}
	}
}
