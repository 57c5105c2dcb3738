/*
 * Wraps one native price bar by pointer: its time, the open, high, low and close prices as
 * integers, and the volume as a double, each read and written straight through the pointer. The
 * time converts through Module1 on every access. RateInfoArray builds non-owning instances over
 * its elements, while an owning instance frees its struct with Module1.delete on Dispose.
 */
using System;
using System.Runtime.InteropServices;
namespace Elviria.MT4Net
{
    public unsafe class RateInfo : IDisposable
    {
        MT4.RateInfo* m_rate_info;

        /// <summary>False for a wrapper over memory that an array or the record that holds it owns; it frees nothing.</summary>
        private bool m_owner;

        /// <summary>
        /// When owner is false, the struct lives inside another allocation and Dispose only clears
        /// the pointer.
        /// </summary>
        public unsafe RateInfo(MT4.RateInfo* record, bool owner = true)
        {
            m_rate_info = record;
            m_owner = owner;
        }
        
        // Time
        public System.DateTime RateTime
        {
            get { return Elviria.MT4Net.Module1.get_datetime(m_rate_info->ctm); }
            set { m_rate_info->ctm = Elviria.MT4Net.Module1.set_datetime(value); }
        }
        // Open price
        public System.Int32 Open
        {
            // Prices are whole integers here, and ToString prints them unscaled.
            get { return m_rate_info->open; }
            set { m_rate_info->open = value; }
        }
        // High price
        public System.Int32 High
        {
            get { return m_rate_info->high; }
            set { m_rate_info->high = value; }
        }
        // Low price
        public System.Int32 Low
        {
            get { return m_rate_info->low; }
            set { m_rate_info->low = value; }
        }
        // Close price
        public System.Int32 Close
        {
            get { return m_rate_info->close; }
            set { m_rate_info->close = value; }
        }
        // Volume
        public System.Double Volume
        {
            get { return m_rate_info->vol; }
            set { m_rate_info->vol = value; }
        }
        public override string ToString()
        {
            System.DateTime ctm = Elviria.MT4Net.Module1.get_datetime(m_rate_info->ctm);
            // RateTime is converted once up front and placed last in the text, after the prices
            // and the volume.
            return string.Format("Open: {0}, High: {1}, Low: {2}, Close: {3}, Volume: {4}, RateTime: {5}", m_rate_info->open, m_rate_info->high, m_rate_info->low, m_rate_info->close, m_rate_info->vol, ctm);
        }
        void Delete()
        {
            // The pointer is nulled whatever the owner flag, so a second Dispose on a non-owner
            // does nothing further.
            if (m_owner)
                Elviria.MT4Net.Module1.delete(m_rate_info);
            m_rate_info = null;
        }
        /// <summary>
        /// Gives callers the same pointer the properties use, so values set through this wrapper
        /// appear in the native struct immediately.
        /// </summary>
        public MT4.RateInfo* ToAPI()
        {
            return m_rate_info;
        }
        private void InternalDelete()
        {
            if (m_owner)
                Elviria.MT4Net.Module1.delete(m_rate_info);
            m_rate_info = null;
        
        }
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions] protected virtual void Dispose([MarshalAsAttribute(UnmanagedType.U1)] bool bDisposing)
        {
            if(bDisposing)
                Delete();
            else
                InternalDelete();
            
        }
        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
    }
}
