/*
 * Presents a native block of MarginLevel records, given as a pointer and element count, as an
 * indexable and enumerable collection. The array takes charge of the block: Dispose passes it to
 * Common.delete_array, while the indexer hands out non-owning MarginLevel wrappers that point into
 * it. The nested enumerator walks indexes 0 to Length - 1 through that indexer. The parameterless
 * constructor yields an empty array with a null pointer.
 */
using System;
using System.Collections.Generic;

namespace Elviria.MT4Net
{
    public class MarginLevelArray : IEnumerable<MarginLevel>, IDisposable
    {
        unsafe MT4.MarginLevel* m_margin_level_array;

        /// <summary>
        /// Stores pointer and count as given, without validation. A size of 0 or below makes every
        /// index fail the bounds check, so enumeration ends at once. The block is later passed to
        /// Common.delete_array on Dispose, so the caller must not release it separately.
        /// </summary>
        public unsafe MarginLevelArray(MT4.MarginLevel* array, int size)
        {
            m_margin_level_array = array;
            m_array_size = size;
        }
        int m_array_size;

        /// <summary>
        /// MoveNext raises the cursor from -1 and returns true while it is below Length. Current at
        /// index -1 or at Length throws IndexOutOfRangeException through the indexer.
        /// </summary>
        private class MarginLevelEnumerator : IEnumerator<MarginLevel>
        {
            private MarginLevelArray m_infos;
            private int m_index;

            public MarginLevelEnumerator(MarginLevelArray infos)
            {
                m_infos = infos;
                m_index = -1;
            }
            private void DisposeUnmanagedResources()
            {
            }

            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            public virtual Boolean MoveNext()
            {
                m_index = m_index + 1;
                Boolean Result = m_index < m_infos.Length;
                return Result;
            }

            /// <summary>
            /// Builds a new non-owning wrapper on every read.
            /// </summary>
            MarginLevel IEnumerator<MarginLevel>.Current { get { return m_infos[m_index]; } }

            public object Current { get { return ((IEnumerator<MarginLevel>)this).Current; } }

            public virtual void Reset()
            {
                m_index = -1;
            }

            protected virtual void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool A_0)
            {
            }
            public void Dispose()
            {
                this.Dispose(true);
                GC.SuppressFinalize(this);
            }
        }

        public virtual IEnumerator<MarginLevel> GetEnumerator()
        {
            IEnumerator<MarginLevel> Result = new MarginLevelEnumerator(this);
            return Result;
        }

        public virtual System.Collections.IEnumerator EnumerableEnumerator()
        {
            System.Collections.IEnumerator Result = this.GetEnumerator();
            return Result;
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.EnumerableEnumerator();
        }

        /// <summary>
        /// Element i starts i * 88 bytes past the base, e.g. index 3 sits 264 bytes in. Indexes
        /// outside 0 to Length - 1 throw before any address is formed.
        /// </summary>
        public unsafe MarginLevel this[int i]
        {
            get
            {
                if (i < m_array_size && i >= 0)
                {
                    return new MarginLevel((MT4.MarginLevel*)((byte*)m_margin_level_array + i * 88), false);
                }
                throw new IndexOutOfRangeException();
            }
        }

        public int Length { get { return m_array_size; } }

        public unsafe MarginLevelArray()
        {
            this.m_margin_level_array = null;
            this.m_array_size = 0;
        }

        /// <summary>
        /// Element wrappers point into this block, so none may be used once it has been passed to
        /// Common.delete_array here; the field is then cleared.
        /// </summary>
        private unsafe void DisposeUnmanagedResources()
        {
            MT4.MarginLevel* pointer = m_margin_level_array;
            Common.delete_array(pointer);
            m_margin_level_array = default(MT4.MarginLevel*);
        }

        private unsafe void Dispose_finally(bool disposing)
        {
            MT4.MarginLevel* pointer = m_margin_level_array;
            Common.delete_array(pointer);
            m_margin_level_array = default(MT4.MarginLevel*);
        }

        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions()]
        protected virtual void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool A_0)
        {
            if (A_0)
            {
                this.DisposeUnmanagedResources();
            }
            else
            {
                this.Dispose_finally(A_0);
            }
        }
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
