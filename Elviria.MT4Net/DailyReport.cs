/*
 * Wraps a native daily account report record, reading and writing its balance, equity and margin
 * figures straight through a pointer. The stored report time is converted to and from DateTime
 * through API helpers on every access. The owner flag set at construction decides whether disposal
 * deletes the record; array indexers create non-owning wrappers over their elements.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace Elviria.MT4Net
{
	/// <summary>
	/// The MT4.DailyReport structure wrapper.
	/// </summary>
	public unsafe partial class DailyReport : IDisposable
	{
		private MT4.DailyReport* m_daily_report;

		/// <summary>False for a wrapper over memory that an array or the record that holds it owns; it frees nothing.</summary>
		private bool m_owner;

		/// <summary>
		/// Pass owner false when the record lives inside memory that another object frees, as the
		/// array indexer does.
		/// </summary>
		public unsafe DailyReport(MT4.DailyReport* record, bool owner = true)
		{
			m_daily_report = record;
			m_owner = owner;
		}

		public int Login
		{
			get { return m_daily_report->m_login; }
			set { m_daily_report->m_login = value; }
		}

		public DateTime ReportTime
		{
			// Nothing is cached: each get converts the raw field anew, so a change made on the
			// native side shows up at once.
			get { return API.WrapperDailyReport_get_report_time(m_daily_report->m_report_time); }
			set { m_daily_report->m_report_time = API.WrapperDailyReport_set_report_time(value); }
		}

		public double BalancePrev
		{
			get { return m_daily_report->m_balance_prev; }
			set { m_daily_report->m_balance_prev = value; }
		}

		public double Balance
		{
			get { return m_daily_report->m_balance; }
			set { m_daily_report->m_balance = value; }
		}

		public double Deposit
		{
			get { return m_daily_report->m_deposit; }
			set { m_daily_report->m_deposit = value; }
		}

		public double Credit
		{
			get { return m_daily_report->m_credit; }
			set { m_daily_report->m_credit = value; }
		}

		public double ProfitClosed
		{
			get { return m_daily_report->m_profit_closed; }
			set { m_daily_report->m_profit_closed = value; }
		}

		public double Profit
		{
			get { return m_daily_report->m_profit; }
			set { m_daily_report->m_profit = value; }
		}

		public double Equity
		{
			get { return m_daily_report->m_equity; }
			set { m_daily_report->m_equity = value; }
		}

		public double Margin
		{
			get { return m_daily_report->m_margin; }
			set { m_daily_report->m_margin = value; }
		}

		public double MarginFree
		{
			get { return m_daily_report->m_margin_free; }
			set { m_daily_report->m_margin_free = value; }
		}

		/// <summary>
		/// The string representation.
		/// </summary>
		public override string ToString()
		{
			// Reads fields directly rather than through the properties, converting the report time
			// with the same helper the getter uses.
			return string.Format("Login: {0}, ReportTime: {1}, Group: {2}, Bank: {3}, BalancePrev: {4}, Balance: {5}, Deposit: {6}, Credit: {7}, ProfitClosed: {8}, Profit: {9}, Equity: {10}, Margin: {11}, MarginFree: {12}", m_daily_report->m_login, API.WrapperDailyReport_get_report_time(m_daily_report->m_report_time), Group, Bank, m_daily_report->m_balance_prev, m_daily_report->m_balance, m_daily_report->m_deposit, m_daily_report->m_credit, m_daily_report->m_profit_closed, m_daily_report->m_profit, m_daily_report->m_equity, m_daily_report->m_margin, m_daily_report->m_margin_free);
		}

		/// <summary>
		/// Destructor.
		/// </summary>
		private void Release()
		{
			// Deletion happens only for an owning wrapper; because the pointer is then cleared,
			// properties must not be used after Dispose.
			if (m_owner)
				API.WrapperDelete(m_daily_report);
			m_daily_report = null;
		}

		/// <summary>
		/// The structure pointer.
		/// </summary>
		public MT4.DailyReport* ToAPI()
		{
			// Returns the live pointer, so writes through it are seen by this wrapper; it stays
			// usable only while the record is not freed.
			return m_daily_report;
		}

		private void Destroy()
		{
			if (m_owner)
				API.WrapperDelete(m_daily_report);
			m_daily_report = null;
		}

		/// <summary>
		/// Dispose of the resources correctly.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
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
			GC.SuppressFinalize(this);
		}
	}
}
