/*
 * Exposes a native block of UserRecord structures as an indexable, enumerable collection bounded
 * by m_array_size. The indexer and the nested enumerator build a new UserRecord for each element.
 * The collection's own Dispose, whether called directly or through the finalizer, hands the whole
 * block to delete_array and clears the pointer.
 */
using MT4;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using static Elviria.MT4Net.Module1;
namespace Elviria.MT4Net
{
	public class UserRecordArray : IEnumerable<UserRecord>, IDisposable
	{
		private class UserRecordEnumerator : IEnumerator<UserRecord>
		{
			private UserRecordArray m_infos;
			private int m_index;

			public UserRecordEnumerator(UserRecordArray infos)
			{
				m_infos = infos;
				m_index = -1;
			}

			public virtual bool MoveNext()
			{
				m_index++;
				// The index starts at -1, so the first call lands on element 0, and the call that
				// reaches Length returns false.
				return m_index < m_infos.Length;
			}

			UserRecord IEnumerator<UserRecord>.Current
			{
				get
				{
					// Reading Current before MoveNext or after the end fails the indexer's range
					// check and throws IndexOutOfRangeException.
					return (m_infos[m_index]);
				}
			}

			object IEnumerator.Current
			{
				get
				{
					return (((IEnumerator<UserRecord>)this).Current);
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

		private unsafe MT4.UserRecord* m_user_record_array = null;
		private int m_array_size;
		public virtual IEnumerator<UserRecord> GetEnumerator()
		{
			return (new UserRecordEnumerator(this));
		}

		public virtual IEnumerator EnumerableEnumerator()
		{
			return (GetEnumerator());
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return (EnumerableEnumerator());
		}

		public unsafe UserRecord this[int i] 
		{
			get
			{
				// The bitwise or evaluates both bounds, rejecting negative indexes and any index
				// at or past the size; with a size of 0, every index throws.
				if ((i >= m_array_size | i < 0)) {
					throw new IndexOutOfRangeException();
				}
				// Points into the middle of the array, so the element wrapper does not own it and
				// frees nothing.
				return new UserRecord(m_user_record_array + i, false);
			}
		}

		public int Length
		{
			get
			{
				return m_array_size;
			}
		}

		public unsafe UserRecordArray()
		{
			m_user_record_array = null;
			m_array_size = 0;
		}

		[HandleProcessCorruptedStateExceptions]
		protected virtual unsafe void Dispose(bool disposing)
		{
			if (disposing) {
				delete_array(m_user_record_array);
				m_user_record_array = null;
			}
			else {
				delete_array(m_user_record_array);
				m_user_record_array = null;
			}
		}

		/// <summary>Dispose the wrapper</summary>
		public void Dispose() 
		{
			Dispose(true);
			System.GC.SuppressFinalize(this);
		}

		~UserRecordArray()
		{
			Dispose(false);
		}
	}
}
