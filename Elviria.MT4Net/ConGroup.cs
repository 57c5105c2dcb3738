/*
 * Exposes a native group-configuration record to .NET by reading and writing its fields through a
 * raw pointer, so every property change lands in native memory at once with no copy. The owner
 * flag passed to the constructor decides whether disposal frees the record through the API helper.
 * The nested security and margin tables come out as non-owning array views at fixed offsets inside
 * the same record, so they are valid only while this record is. Dispose clears the pointer, after
 * which no property may be read.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace Elviria.MT4Net
{
	/// <summary>
	/// The MT4.ConGroup structure wrapper.
	/// </summary>
	public unsafe partial class ConGroup : IDisposable
	{
		/// <summary>
		/// Points at the record that all properties read and write; it is null after disposal.
		/// </summary>
		private MT4.ConGroup* m_con_group;

		/// <summary>False for a wrapper over memory that an array or the record that holds it owns; it frees nothing.</summary>
		private bool m_owner;

		/// <summary>
		/// With owner left true, this wrapper frees the record on Dispose; array indexers pass
		/// false so that a single element never frees memory its array holds.
		/// </summary>
		public unsafe ConGroup(MT4.ConGroup* record, bool owner = true)
		{
			m_con_group = record;
			m_owner = owner;
		}

		public bool Enable
		{
			// Marshalled as one byte; the native int reads true for any nonzero value, so a stored
			// 2 reads true and writing it back stores 1.
			[return: MarshalAs(UnmanagedType.U1)]
			get { return m_con_group->enable != 0; }
			[param: MarshalAs(UnmanagedType.U1)]
			set { m_con_group->enable = value ? 1 : 0; }
		}

		public int Timeout
		{
			get { return m_con_group->timeout; }
			set { m_con_group->timeout = value; }
		}

		public bool AdvSecurity
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get { return m_con_group->adv_security != 0; }
			[param: MarshalAs(UnmanagedType.U1)]
			set { m_con_group->adv_security = value ? 1 : 0; }
		}

		public bool CopiesEnabled
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get { return m_con_group->copies != 0; }
			[param: MarshalAs(UnmanagedType.U1)]
			set { m_con_group->copies = value ? 1 : 0; }
		}

		public bool ReportsEnabled
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get { return m_con_group->reports != 0; }
			[param: MarshalAs(UnmanagedType.U1)]
			set { m_con_group->reports = value ? 1 : 0; }
		}

		public int DefaultLeverage
		{
			get { return m_con_group->default_leverage; }
			set { m_con_group->default_leverage = value; }
		}

		public double DefaultDeposit
		{
			get { return m_con_group->default_deposit; }
			set { m_con_group->default_deposit = value; }
		}

		public int MaxSecurities
		{
			get { return m_con_group->maxsecurities; }
			set { m_con_group->maxsecurities = value; }
		}

		public GroupSecurityArray SecGroups
		{
			// Builds a fresh non-owning view of 32 entries, starting 664 bytes into the record,
			// each time it is read; disposing the view frees nothing.
			get { return new GroupSecurityArray((MT4.ConGroupSec*)((byte*)m_con_group + 664), 32, false); }
		}

		public GroupMarginArray SecMargins
		{
			// Reports 128 entries regardless of SecmarginsTotal; the view does not consult that
			// count, so unused entries are enumerated too.
			get { return new GroupMarginArray((MT4.ConGroupMargin*)((byte*)m_con_group + 4248), 128, false); }
		}

		public int SecmarginsTotal
		{
			get { return m_con_group->secmargins_total; }
			set { m_con_group->secmargins_total = value; }
		}

		public double Credit
		{
			get { return m_con_group->credit; }
			set { m_con_group->credit = value; }
		}

		public int MarginCall
		{
			get { return m_con_group->margin_call; }
			set { m_con_group->margin_call = value; }
		}

		public int MarginMode
		{
			get { return m_con_group->margin_mode; }
			set { m_con_group->margin_mode = value; }
		}

		public int MarginStopout
		{
			get { return m_con_group->margin_stopout; }
			set { m_con_group->margin_stopout = value; }
		}

		public double Interestrate
		{
			get { return m_con_group->interestrate; }
			set { m_con_group->interestrate = value; }
		}

		public int UseSwap
		{
			get { return m_con_group->use_swap; }
			set { m_con_group->use_swap = value; }
		}

		public int News
		{
			get { return m_con_group->news; }
			set { m_con_group->news = value; }
		}

		public int Rights
		{
			get { return m_con_group->rights; }
			set { m_con_group->rights = value; }
		}

		public int CheckIEPrices
		{
			get { return m_con_group->check_ie_prices; }
			set { m_con_group->check_ie_prices = value; }
		}

		public int MaxPositions
		{
			get { return m_con_group->maxpositions; }
			set { m_con_group->maxpositions = value; }
		}

		public int CloseReopen
		{
			get { return m_con_group->close_reopen; }
			set { m_con_group->close_reopen = value; }
		}

		public int HedgeProhibited
		{
			get { return m_con_group->hedge_prohibited; }
			set { m_con_group->hedge_prohibited = value; }
		}

		public int CloseFIFO
		{
			get { return m_con_group->close_fifo; }
			set { m_con_group->close_fifo = value; }
		}

		public int HedgeLargeLeg
		{
			get { return m_con_group->hedge_largeleg; }
			set { m_con_group->hedge_largeleg = value; }
		}

		public MarginControllingType MarginType
		{
			// The cast does no checking, so a native value with no matching enum member passes
			// through unchanged as a bare number.
			get { return (MarginControllingType)m_con_group->margin_type; }
			set { m_con_group->margin_type = (int)value; }
		}

		public int ArchivePeriod
		{
			get { return m_con_group->archive_period; }
			set { m_con_group->archive_period = value; }
		}

		public int ArchiveMaxBalance
		{
			get { return m_con_group->archive_max_balance; }
			set { m_con_group->archive_max_balance = value; }
		}

		public int StopoutSkipHedged
		{
			get { return m_con_group->stopout_skip_hedged; }
			set { m_con_group->stopout_skip_hedged = value; }
		}

		public int ArchivePendingPeriod
		{
			get { return m_con_group->archive_pending_period; }
			set { m_con_group->archive_pending_period = value; }
		}

		/// <summary>
		/// The string representation.
		/// </summary>
		public override string ToString()
		{
			return string.Format("Name: {0}, Company: {1}, Signature: {2}, DefaultDeposit: {3}, DefaultLeverage: {4}", Name, Company, Signature, m_con_group->default_deposit, m_con_group->default_leverage);
		}

		/// <summary>
		/// Destructor.
		/// </summary>
		private void Release()
		{
			// Only an owning wrapper deletes; the pointer is cleared either way so the wrapper no
			// longer refers to the record.
			if (m_owner)
				API.WrapperDelete(m_con_group);
			m_con_group = null;
		}

		/// <summary>
		/// The structure pointer.
		/// </summary>
		public MT4.ConGroup* ToAPI()
		{
			// Hands out the raw pointer without transferring ownership; it stays usable only until
			// the record is freed.
			return m_con_group;
		}

		private void Destroy()
		{
			if (m_owner)
				API.WrapperDelete(m_con_group);
			m_con_group = null;
		}

		/// <summary>
		/// Dispose of the resources correctly.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			// Both branches leave the pointer cleared; the flag only chooses which private helper
			// runs.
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
