/*
 * Presents a block of SymbolInfo records, reached through a raw pointer and a count, as an
 * indexable and enumerable collection. Indexing computes an element address from a fixed byte
 * stride and returns a new non-owning SymbolInfo over it. The nested enumerator walks 0 to Length
 * - 1 through that indexer. Dispose passes the block to Common.delete_array, so element wrappers
 * must not be used after the array is disposed. The parameterless constructor leaves the pointer
 * null and Length 0.
 */
using System;
using System.Collections.Generic;

namespace Elviria.MT4Net
{
    public class SymbolInfoArray : IEnumerable<SymbolInfo>, IDisposable
    {
        unsafe MT4.SymbolInfo* m_symbol_info_array;
        int m_array_size;

        /// <summary>
        /// The cursor starts at -1, so Current throws IndexOutOfRangeException until the first
        /// MoveNext returns true, and again once MoveNext has returned false.
        /// </summary>
        private class SymbolInfoEnumerator : IEnumerator<SymbolInfo>
        {
            private SymbolInfoArray m_infos;
            private int m_index;

            public SymbolInfoEnumerator(SymbolInfoArray infos)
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

            SymbolInfo IEnumerator<SymbolInfo>.Current { get { return m_infos[m_index]; } }

            public object Current { get { return ((IEnumerator<SymbolInfo>)this).Current; } }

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

        public virtual IEnumerator<SymbolInfo> GetEnumerator()
        {
            IEnumerator<SymbolInfo> Result = new SymbolInfoEnumerator(this);
            return Result;
        }

        /// <summary>
        /// Non-generic bridge used by IEnumerable.GetEnumerator. It calls the virtual
        /// GetEnumerator, so an override there also changes non-generic enumeration.
        /// </summary>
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
        /// Element i starts i * 112 bytes past the base, e.g. index 2 is 224 bytes in. An index
        /// below 0 or at or above Length throws before any address is computed.
        /// </summary>
        public unsafe SymbolInfo this[int i]
        {
            get
            {
                if (i < m_array_size && i >= 0)
                {
                    return new SymbolInfo((MT4.SymbolInfo*)((byte*)m_symbol_info_array + i * 112), false);
                }
                throw new IndexOutOfRangeException();
            }
        }

        public int Length { get { return m_array_size; } }

        public unsafe SymbolInfoArray()
        {
            this.m_symbol_info_array = null;
            this.m_array_size = 0;
        }

        private unsafe void DisposeUnmanagedResources()
        {
            MT4.SymbolInfo* pointer = m_symbol_info_array;
            Common.delete_array(pointer);
            m_symbol_info_array = default(MT4.SymbolInfo*);
        }

        private unsafe void Dispose_finally(bool disposing)
        {
            MT4.SymbolInfo* pointer = m_symbol_info_array;
            Common.delete_array(pointer);
            m_symbol_info_array = default(MT4.SymbolInfo*);
        }

        /// <summary>
        /// Both branches pass the pointer to Common.delete_array and clear it, so A_0 does not
        /// change the result.
        /// </summary>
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
