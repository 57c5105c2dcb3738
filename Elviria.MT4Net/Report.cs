/*
 * Exposes two native report-request structs through one pointer each: one for group reports and
 * one for daily group reports. Both convert their From and To dates through Module1 on each access
 * and pass Total straight through, and the daily request adds a Reserved integer. Neither class
 * frees its struct, since neither has a Dispose.
 */
using System;
using Elviria.MT4Net;
using MT4.Data;
namespace Elviria.MT4Net
{
    public unsafe class ReportGroupRequest
    {
        /// <summary>
        /// Every property dereferences this pointer, so it must point at a live struct before any
        /// property or ToAPI result is used.
        /// </summary>
        MT4.ReportGroupRequest* m_report_group_request;
        
        // start date
        public System.DateTime From
        {
            get { return Elviria.MT4Net.Module1.get_datetime(m_report_group_request->from); }
            set { m_report_group_request->from = Elviria.MT4Net.Module1.set_datetime(value); }
        }
        // end date
        public System.DateTime To
        {
            get { return Elviria.MT4Net.Module1.get_datetime(m_report_group_request->to); }
            set { m_report_group_request->to = Elviria.MT4Net.Module1.set_datetime(value); }
        }
        // number of groups in array
        public System.Int32 Total
        {
            get { return m_report_group_request->total; }
            set { m_report_group_request->total = value; }
        }
        /// <summary>
        /// Returns the struct holding whatever From, To and Total were set through the properties,
        /// for use in native calls.
        /// </summary>
        public MT4.ReportGroupRequest* ToAPI()
        {
            return m_report_group_request;
        }
    }
    public unsafe class DailyGroupRequest
    {
        /// <summary>
        /// As in ReportGroupRequest, every property reads and writes this struct directly.
        /// </summary>
        MT4.DailyGroupRequest* m_daily_group_request;
        
        // start date
        public System.DateTime From
        {
            get { return Elviria.MT4Net.Module1.get_datetime(m_daily_group_request->from); }
            set { m_daily_group_request->from = Elviria.MT4Net.Module1.set_datetime(value); }
        }
        // end date
        public System.DateTime To
        {
            get { return Elviria.MT4Net.Module1.get_datetime(m_daily_group_request->to); }
            set { m_daily_group_request->to = Elviria.MT4Net.Module1.set_datetime(value); }
        }
        // number of groups in array
        public System.Int32 Total
        {
            get { return m_daily_group_request->total; }
            set { m_daily_group_request->total = value; }
        }
        // 0-detailed, 1-brief
        public System.Int32 Reserved
        {
            get { return m_daily_group_request->reserved; }
            set { m_daily_group_request->reserved = value; }
        }
        /// <summary>
        /// Plays the same role as ReportGroupRequest.ToAPI, for the daily request.
        /// </summary>
        public MT4.DailyGroupRequest* ToAPI()
        {
            return m_daily_group_request;
        }
    }
}
