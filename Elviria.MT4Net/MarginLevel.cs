/*
 * Wraps one native MT4.MarginLevel record reached through a raw pointer. Each property reads or
 * writes the record field of the same name directly, and LevelType is cast to and from
 * MarginLevelType. The owner flag set by the constructor decides whether disposal passes the
 * pointer to Common.delete. MarginLevelArray's indexer creates wrappers with owner false over its
 * own block. Dispose clears the pointer, so nothing may be read afterwards.
 */
using System;
using System.Text;

namespace Elviria.MT4Net
{
    public partial class MarginLevel : IDisposable
    {
        unsafe MT4.MarginLevel* m_margin_level;

        /// <summary>False for a wrapper over memory that an array or the record that holds it owns; it frees nothing.</summary>
        private bool m_owner;

        /// <summary>
        /// Keeps the pointer as passed, with no null check. Owner defaults to true, so pass false
        /// for a record that another object disposes.
        /// </summary>
        public unsafe MarginLevel(MT4.MarginLevel* record, bool owner = true)
        {
            m_margin_level = record;
            m_owner = owner;
        }

        public unsafe int Login
        {
            get { return m_margin_level->Login; }
            set { m_margin_level->Login = value; }
        }

        public unsafe int Leverage
        {
            get { return m_margin_level->Leverage; }
            set { m_margin_level->Leverage = value; }
        }

        public unsafe int Updated
        {
            get { return m_margin_level->Updated; }
            set { m_margin_level->Updated = value; }
        }

        public unsafe double Balance
        {
            get { return m_margin_level->Balance; }
            set { m_margin_level->Balance = value; }
        }

        public unsafe double Equity
        {
            get { return m_margin_level->Equity; }
            set { m_margin_level->Equity = value; }
        }

        public unsafe int Volume
        {
            get { return m_margin_level->Volume; }
            set { m_margin_level->Volume = value; }
        }

        public unsafe double Margin
        {
            get { return m_margin_level->Margin; }
            set { m_margin_level->Margin = value; }
        }

        public unsafe double MarginFree
        {
            get { return m_margin_level->MarginFree; }
            set { m_margin_level->MarginFree = value; }
        }

        public unsafe double MarginlevelValue
        {
            get { return m_margin_level->MarginlevelValue; }
            set { m_margin_level->MarginlevelValue = value; }
        }

        public unsafe int MarginType
        {
            get { return m_margin_level->MarginType; }
            set { m_margin_level->MarginType = value; }
        }

        /// <summary>
        /// Cast without validation: an int outside MarginLevelType's members reads back as an
        /// unnamed enum value.
        /// </summary>
        public unsafe MarginLevelType LevelType
        {
            get { return (MarginLevelType)m_margin_level->LevelType; }
            set { m_margin_level->LevelType = (int)value; }
        }

        /// <summary>
        /// Reads fields straight from the pointer instead of through the properties, apart from
        /// Group. LevelType is cast so the text shows the enum member's name, or its number when no
        /// member matches.
        /// </summary>
        public override unsafe string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("Login: {0}, Group: {1}, Leverage: {2}, Updated: {3}, Balance: {4}",
                m_margin_level->Login, Group, m_margin_level->Leverage, m_margin_level->Updated, m_margin_level->Balance);
            sb.AppendFormat(", Equity: {0}, Volume: {1}, Margin: {2}, MarginFree: {3}, MarginLevelValue: {4}",
                m_margin_level->Equity, m_margin_level->Volume, m_margin_level->Margin, m_margin_level->MarginFree, m_margin_level->MarginlevelValue);
            MT4.MarginLevel* tml = m_margin_level;
            sb.AppendFormat(", MarginType: {0}, LevelType: {1}", tml->MarginType, (MarginLevelType)tml->LevelType);
            return sb.ToString();
        }

        /// <summary>
        /// Hands an owned pointer to Common.delete, skips that for a non-owning element wrapper,
        /// then nulls the field; Dispose_finally repeats these steps for Dispose(false).
        /// </summary>
        private unsafe void DisposeUnmanagedResources()
        {
            MT4.MarginLevel* pointer = m_margin_level;
            if (m_owner)
                Common.delete(pointer);
            m_margin_level = default(MT4.MarginLevel*);
        }

        /// <summary>
        /// Gives native calls the wrapped pointer itself. Ownership stays with this wrapper or the
        /// array that holds the record, and the pointer is null once this wrapper is disposed.
        /// </summary>
        public unsafe MT4.MarginLevel* ToAPI()
        {
            return m_margin_level;
        }

        private unsafe void Dispose_finally(bool disposing)
        {
            MT4.MarginLevel* pointer = m_margin_level;
            if (m_owner)
                Common.delete(pointer);
            m_margin_level = default(MT4.MarginLevel*);
        }

        /// <summary>
        /// Both branches run the same owner check and clear the pointer, so the result does not
        /// depend on A_0.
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
            // Cleanup has already run in Dispose(true), so finalization is suppressed.
            GC.SuppressFinalize(this);
        }
    }
}
