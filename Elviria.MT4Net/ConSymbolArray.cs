/*
 * Presents a block of ConSymbol records, reached through a raw pointer, as an indexable and
 * enumerable collection of Length elements. The indexer computes each element's address from a
 * fixed byte stride and wraps it in a new non-owning ConSymbol. Elements therefore share the
 * array's memory, and only the array passes that memory to Common.delete_array on Dispose. The
 * nested enumerator walks indexes 0 to Length - 1 through the same indexer, and the parameterless
 * constructor leaves an empty, null-pointer array.
 */
using System;
using System.Collections.Generic;

namespace Elviria.MT4Net
{
    public class ConSymbolArray : IEnumerable<ConSymbol>, IDisposable
    {
        unsafe MT4.ConSymbol* m_con_symbol_array;
        int m_array_size;

        /// <summary>
        /// Holds only the array and a cursor; MoveNext adds one and succeeds while the cursor is
        /// below Length. Reading Current at index -1, before the first MoveNext, or after MoveNext
        /// has returned false throws IndexOutOfRangeException from the indexer.
        /// </summary>
        private class ConSymbolEnumerator : IEnumerator<ConSymbol>
        {
            private ConSymbolArray m_infos;
            private int m_index;

            public ConSymbolEnumerator(ConSymbolArray infos)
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
            /// Each read builds a fresh wrapper, so two reads of Current at one position give
            /// different objects over the same record.
            /// </summary>
            ConSymbol IEnumerator<ConSymbol>.Current { get { return m_infos[m_index]; } }

            public object Current { get { return ((IEnumerator<ConSymbol>)this).Current; } }

            public virtual void Reset()
            {
                m_index = -1;
            }

            protected virtual void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool A_0)
            {
            }
            /// <summary>
            /// Nothing native is held here; disposing the enumerator leaves the array and its
            /// memory untouched.
            /// </summary>
            public void Dispose()
            {
                this.Dispose(true);
                GC.SuppressFinalize(this);
            }
        }

        public virtual IEnumerator<ConSymbol> GetEnumerator()
        {
            IEnumerator<ConSymbol> Result = new ConSymbolEnumerator(this);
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
        /// Element i starts i * 1936 bytes past the base, e.g. index 2 is 3872 bytes in. The bounds
        /// check runs first, so an index of -1 or Length throws instead of forming an address
        /// outside the block.
        /// </summary>
        public unsafe ConSymbol this[int i]
        {
            get
            {
                if (i < m_array_size && i >= 0)
                {
                    return new ConSymbol((MT4.ConSymbol*)((byte*)m_con_symbol_array + i * 1936), false);
                }
                throw new IndexOutOfRangeException();
            }
        }

        public int Length { get { return m_array_size; } }

        public unsafe ConSymbolArray()
        {
            this.m_con_symbol_array = null;
            this.m_array_size = 0;
        }

        /// <summary>
        /// Passes the pointer to Common.delete_array, then clears it; Dispose_finally repeats these
        /// steps for Dispose(false). Element wrappers from the indexer point into this block, so
        /// they must not be used after the array is disposed.
        /// </summary>
        private unsafe void DisposeUnmanagedResources()
        {
            MT4.ConSymbol* pointer = m_con_symbol_array;
            Common.delete_array(pointer);
            m_con_symbol_array = default(MT4.ConSymbol*);
        }

        private unsafe void Dispose_finally(bool disposing)
        {
            MT4.ConSymbol* pointer = m_con_symbol_array;
            Common.delete_array(pointer);
            m_con_symbol_array = default(MT4.ConSymbol*);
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
