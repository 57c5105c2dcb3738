/*
 * Wraps one native MT4.SymbolInfo record reached through a raw pointer, with properties that read
 * and write the record field of the same name on every access. LastTime is stored as an int and
 * converted through Common's helpers, and CommType is cast to and from CommisionType. The
 * constructor's owner flag decides whether disposal passes the pointer to Common.delete.
 * SymbolInfoArray's indexer creates non-owning wrappers over its block. Dispose clears the
 * pointer, after which no property or ToString call may be made.
 */
using System;
using System.Text;

namespace Elviria.MT4Net
{
    public partial class SymbolInfo : IDisposable
    {
        unsafe MT4.SymbolInfo* m_symbol_info;

        /// <summary>False for a wrapper over memory that an array or the record that holds it owns; it frees nothing.</summary>
        private bool m_owner;

        /// <summary>
        /// Stores the pointer without copying or checking it. Owner defaults to true, so a caller
        /// that keeps the record's memory elsewhere must pass false.
        /// </summary>
        public unsafe SymbolInfo(MT4.SymbolInfo* record, bool owner = true)
        {
            m_symbol_info = record;
            m_owner = owner;
        }

        public unsafe int Digits
        {
            get { return m_symbol_info->Digits; }
            set { m_symbol_info->Digits = value; }
        }

        public unsafe int Count
        {
            get { return m_symbol_info->Count; }
            set { m_symbol_info->Count = value; }
        }

        public unsafe int Visible
        {
            get { return m_symbol_info->Visible; }
            set { m_symbol_info->Visible = value; }
        }

        public unsafe int Type
        {
            get { return m_symbol_info->Type; }
            set { m_symbol_info->Type = value; }
        }

        public unsafe double Point
        {
            get { return m_symbol_info->Point; }
            set { m_symbol_info->Point = value; }
        }

        public unsafe int Spread
        {
            get { return m_symbol_info->Spread; }
            set { m_symbol_info->Spread = value; }
        }

        public unsafe int SpreadBalance
        {
            get { return m_symbol_info->SpreadBalance; }
            set { m_symbol_info->SpreadBalance = value; }
        }

        public unsafe int Direction
        {
            get { return m_symbol_info->Direction; }
            set { m_symbol_info->Direction = value; }
        }

        public unsafe int Updateflag
        {
            get { return m_symbol_info->Updateflag; }
            set { m_symbol_info->Updateflag = value; }
        }

        /// <summary>
        /// Converted on each access with Common.DateTimeFromInt and Common.IntFromDateTime, so the
        /// record only ever holds the int form.
        /// </summary>
        public unsafe DateTime LastTime
        {
            get { return Common.DateTimeFromInt(m_symbol_info->LastTime); }
            set { m_symbol_info->LastTime = Common.IntFromDateTime(value); }
        }

        public unsafe double Bid
        {
            get { return m_symbol_info->Bid; }
            set { m_symbol_info->Bid = value; }
        }

        public unsafe double Ask
        {
            get { return m_symbol_info->Ask; }
            set { m_symbol_info->Ask = value; }
        }

        public unsafe double High
        {
            get { return m_symbol_info->High; }
            set { m_symbol_info->High = value; }
        }

        public unsafe double Low
        {
            get { return m_symbol_info->Low; }
            set { m_symbol_info->Low = value; }
        }

        public unsafe double Commission
        {
            get { return m_symbol_info->Commission; }
            set { m_symbol_info->Commission = value; }
        }

        /// <summary>
        /// Plain cast: a stored int with no CommisionType member comes back as an unnamed value,
        /// not an error.
        /// </summary>
        public unsafe CommisionType CommType
        {
            get { return (CommisionType)m_symbol_info->CommType; }
            set { m_symbol_info->CommType = (int)value; }
        }

        /// <summary>
        /// Reads fields directly from the pointer, with Symbol taken from its property. LastTime
        /// and CommType are converted the same way their properties do, so the text shows a date
        /// and an enum name.
        /// </summary>
        public unsafe override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("Symbol: {0}, Bid: {1}, Ask: {2}, High: {3}, Low: {4}, Direction: {5}, Updateflag: {6}",
                Symbol, m_symbol_info->Bid, m_symbol_info->Ask, m_symbol_info->High, m_symbol_info->Low, m_symbol_info->Direction, m_symbol_info->Updateflag);
            DateTime ltime = Common.DateTimeFromInt(m_symbol_info->LastTime);
            sb.AppendFormat(", LastTime: {0}, SpreadBalance: {1}, Type: {2}, Count: {3}, CommType: {4}",
                ltime, m_symbol_info->SpreadBalance, m_symbol_info->Type, m_symbol_info->Count, (CommisionType)m_symbol_info->CommType);
            return sb.ToString();
        }

        /// <summary>
        /// An owning wrapper passes the pointer to Common.delete and a non-owning one does not;
        /// both then null the field, and Dispose_finally repeats the same steps for Dispose(false).
        /// </summary>
        private unsafe void DisposeUnmanagedResources()
        {
            MT4.SymbolInfo* pointer = m_symbol_info;
            if (m_owner)
                Common.delete(pointer);
            m_symbol_info = default(MT4.SymbolInfo*);
        }

        /// <summary>
        /// Returns the pointer itself for native calls. It stays with this wrapper or the array
        /// behind it, and it is null after Dispose.
        /// </summary>
        public unsafe MT4.SymbolInfo* ToAPI()
        {
            return m_symbol_info;
        }

        private unsafe void Dispose_finally(bool disposing)
        {
            MT4.SymbolInfo* pointer = m_symbol_info;
            if (m_owner)
                Common.delete(pointer);
            m_symbol_info = default(MT4.SymbolInfo*);
        }

        /// <summary>
        /// Both branches give the same result, so A_0 does not change what is cleaned up.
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
