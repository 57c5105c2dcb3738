/*
 * Exposes the text fields of the record wrappers as .NET strings. Each getter builds a new string
 * from the wrapper's native record pointer on every read, taking the bytes up to the first zero,
 * so nothing is cached and a later change in the native record shows in the next read. ConGroup,
 * ConSymbol and the other records with named buffers are read by field name. TradeRecord,
 * TradeTransInfo and UserRecord are read at fixed byte offsets from the start of the record.
 */
using System;

namespace Elviria.MT4Net
{
	// The text fields of the records, read as ANSI strings from the native record each time.
	public unsafe partial class ConGroup
	{
		public string Name
		{
			get { return new string(m_con_group->group); }
		}

		public string Company
		{
			get { return new string(m_con_group->company); }
		}

		public string Signature
		{
			get { return new string(m_con_group->signature); }
		}
	}

	public unsafe partial class ConSymbol
	{
		public string Symbol
		{
			get { return new string(m_con_symbol->symbol); }
		}

		public string Description
		{
			get { return new string(m_con_symbol->description); }
		}

		public string Currency
		{
			get { return new string(m_con_symbol->currency); }
		}
	}

	public unsafe partial class DailyReport
	{
		public string Group
		{
			get { return new string(m_daily_report->group); }
		}

		public string Bank
		{
			get { return new string(m_daily_report->bank); }
		}
	}

	public unsafe partial class ExposureValue
	{
		public string Currency
		{
			get { return new string(m_exposure_value->currency); }
		}
	}

	public unsafe partial class GroupMargin
	{
		public string Symbol
		{
			get { return new string(m_group_margin->symbol); }
		}
	}

	public unsafe partial class MarginLevel
	{
		public string Group
		{
			get { return new string(m_margin_level->group); }
		}
	}

	public unsafe partial class OnlineRecord
	{
		public string Group
		{
			get { return new string(m_online_record->group); }
		}
	}

	public unsafe partial class SymbolInfo
	{
		public string Symbol
		{
			get { return new string(m_symbol_info->symbol); }
		}
	}

	public unsafe partial class SymbolSummary
	{
		public string Symbol
		{
			get { return new string(m_symbol_summary->symbol); }
		}
	}

	public unsafe partial class ChartInfo
	{
		public string Symbol
		{
			get { return new string(m_chart_info->symbol); }
		}
	}

	public unsafe partial class TradeRecord
	{
		public string Symbol
		{
			// Offsets count bytes from the start of the native trade record, so a change in the
			// native layout has to be mirrored in these numbers by hand.
			get { return new string((SByte*)((IntPtr)m_trade_record + 8)); }
		}

		public string Comment
		{
			get { return new string((SByte*)((IntPtr)m_trade_record + 148)); }
		}
	}

	public unsafe partial class TradeTransInfo
	{
		public string Symbol
		{
			// Symbol begins 12 bytes into the transaction record and Comment begins 56 bytes in,
			// counted from the start of the block that m_trade_trans_info points at.
			get { return new string((SByte*)((IntPtr)m_trade_trans_info + 12)); }
		}

		public string Comment
		{
			get { return new string((SByte*)((IntPtr)m_trade_trans_info + 56)); }
		}
	}

	public unsafe partial class UserRecord
	{
		public string Country
		{
			// Counted to the next field's offset, the offsets leave 32 bytes each for Country,
			// City, State, Phone and Id, 16 for Zipcode, 128 for Address, 48 for Email and 64 for
			// Comment; Status is the last field read.
			get { return new string((SByte*)((IntPtr)m_user_record + 236)); }
		}

		public string City
		{
			get { return new string((SByte*)((IntPtr)m_user_record + 268)); }
		}

		public string State
		{
			get { return new string((SByte*)((IntPtr)m_user_record + 300)); }
		}

		public string Zipcode
		{
			get { return new string((SByte*)((IntPtr)m_user_record + 332)); }
		}

		public string Address
		{
			get { return new string((SByte*)((IntPtr)m_user_record + 348)); }
		}

		public string Phone
		{
			get { return new string((SByte*)((IntPtr)m_user_record + 476)); }
		}

		public string Email
		{
			get { return new string((SByte*)((IntPtr)m_user_record + 508)); }
		}

		public string Comment
		{
			get { return new string((SByte*)((IntPtr)m_user_record + 556)); }
		}

		public string Id
		{
			get { return new string((SByte*)((IntPtr)m_user_record + 620)); }
		}

		public string Status
		{
			get { return new string((SByte*)((IntPtr)m_user_record + 652)); }
		}
	}
}
