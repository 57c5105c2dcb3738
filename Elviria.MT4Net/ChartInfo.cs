/*
 * Wraps a native chart-request struct held by a raw pointer and exposes its period, time range,
 * time sign and mode as properties that read and write the struct in place. Times pass through
 * Module1.get_datetime and set_datetime on every access, and the enum values are plain integer
 * casts. Dispose frees the struct through Module1.delete and then nulls the pointer, so no
 * property may be used afterwards.
 */
using System;
using System.Runtime.InteropServices;
namespace Elviria.MT4Net
{
    public unsafe partial class ChartInfo : IDisposable
    {
        /// <summary>
        /// This is the native struct the wrapper frees on Dispose. Every property dereferences it
        /// directly, so no value is cached on the managed side.
        /// </summary>
        MT4.ChartInfo* m_chart_info;
        
        // Period (see ChartPeriod)
        public ChartPeriod Period
        {
            // Casting an int to ChartPeriod never fails, so a stored value with no named member
            // comes back as an unnamed enum value.
            get { return (ChartPeriod)(m_chart_info->period); }
            set { m_chart_info->period = (int)(value); }
        }
        // Start time (array start)
        public System.DateTime Start
        {
            get { return Elviria.MT4Net.Module1.get_datetime(m_chart_info->start); }
            set { m_chart_info->start = Elviria.MT4Net.Module1.set_datetime(value); }
        }
        // End time (array end)
        public System.DateTime End
        {
            get { return Elviria.MT4Net.Module1.get_datetime(m_chart_info->end); }
            set { m_chart_info->end = Elviria.MT4Net.Module1.set_datetime(value); }
        }
        // Meeting time
        public System.DateTime Timesign
        {
            get { return Elviria.MT4Net.Module1.get_datetime(m_chart_info->timesign); }
            set { m_chart_info->timesign = Elviria.MT4Net.Module1.set_datetime(value); }
        }
        // Determination Mode (see ChartMode)
        public ChartMode Mode
        {
            get { return (ChartMode)(m_chart_info->mode); }
            set { m_chart_info->mode = (int)(value); }
        }
        public override string ToString()
        {
            // The three times are each converted once here, before the format string is built.
            System.DateTime start = Elviria.MT4Net.Module1.get_datetime(m_chart_info->start);
            System.DateTime end = Elviria.MT4Net.Module1.get_datetime(m_chart_info->end);
            System.DateTime timesign = Elviria.MT4Net.Module1.get_datetime(m_chart_info->timesign);
            return string.Format("Symbol: {0}, Period: {1}, Start: {2}, End: {3}, Timesign: {4}, Mode: {5}", this.Symbol, (ChartPeriod)(m_chart_info->period), start, end, timesign, (ChartMode)(m_chart_info->mode));
        }
        void Delete()
        {
            Elviria.MT4Net.Module1.delete(m_chart_info);
            m_chart_info = null;
        }
        /// <summary>
        /// Returns the raw pointer without giving up ownership. Dispose still frees it, so the
        /// caller must not keep it past that point.
        /// </summary>
        public MT4.ChartInfo* ToAPI()
        {
            return m_chart_info;
        }
        private void InternalDelete()
        {
            Elviria.MT4Net.Module1.delete(m_chart_info);
            m_chart_info = null;
        
        }
        /// <summary>
        /// Both branches free the struct and null the pointer, so the flag does not change the
        /// result here.
        /// </summary>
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
