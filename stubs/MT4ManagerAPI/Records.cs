// Stand-in for the record structs of the native MT4 manager API (mtmanapi). Only the fields that the wrapper
// reads by name are named; the records that the wrapper reaches by byte offset are plain blocks of their size.
// Layouts keep every offset and stride the wrapper uses.
using System.Runtime.InteropServices;

namespace MT4
{
    [StructLayout(LayoutKind.Sequential, Size = 1060)] public struct UserRecord { public int login; }
    [StructLayout(LayoutKind.Sequential, Size = 204)] public struct TradeRecord { public int order; }
    [StructLayout(LayoutKind.Sequential, Size = 96)] public struct TradeTransInfo { public byte type; }
    [StructLayout(LayoutKind.Sequential, Size = 168)] public struct RequestInfo { public int id; }
    [StructLayout(LayoutKind.Sequential, Size = 16)] public struct ServerLog { public int code; }
    [StructLayout(LayoutKind.Sequential, Size = 636)] public struct NewsTopic { public uint key; }
    [StructLayout(LayoutKind.Sequential, Size = 1180)] public struct NewsTopicNew { public uint key; }
    [StructLayout(LayoutKind.Sequential, Size = 12)] public struct BalanceDiff { public int login; }
    [StructLayout(LayoutKind.Sequential, Size = 1536)] public struct ConCommon { public int reserved; }
    [StructLayout(LayoutKind.Sequential, Size = 25)] public struct GroupCommandInfo { public int len; }
    [StructLayout(LayoutKind.Sequential, Size = 656)] public struct ConPlugin { public int reserved; }
    [StructLayout(LayoutKind.Sequential, Size = 132)] public struct PluginInfo { public int reserved; }
    [StructLayout(LayoutKind.Sequential, Size = 160)] public struct PluginCfg { public int reserved; }

    public unsafe struct ConSymbolGroup
    {
        /// <summary>
        /// A C# char is two bytes, so these buffers take 32 and 128 bytes, where the real record's
        /// single-byte char arrays take 16 and 64.
        /// </summary>
        public fixed char name[16];
        public fixed char descriptions[64];
    }

    public struct ConGroupSec
    {
        public int show, trade, exe_mode;
        public double commission;
        public int commission_type, commission_lots;
        public double agent_commission;
        public int agent_commission_type, spread_diff, lot_min, lot_max, lot_step, ie_deviation, confirmation, trade_rights,
            ie_quick_mode, auto_close_out_mode;
        public double comission_tax;
        public int agent_conmission_mode, freemargin_mode, reserved0, reserved1, reserved2;
    }

    public unsafe struct ConGroupMargin
    {
        public fixed sbyte symbol[12];
        public double m_swap_long, m_swap_short, m_margin_divider;
        public fixed int reserved[7];
    }

    public unsafe struct ConGroup
    {
        public fixed sbyte group[16];
        public int enable, timeout, adv_security;
        public fixed sbyte company[128];
        public fixed sbyte signature[128];
        public fixed sbyte strings[352];
        public int copies, reports, default_leverage;
        public double default_deposit;
        public int maxsecurities;
        public ConGroupSecs secgroups;
        public ConGroupMargins secmargins;
        public int secmargins_total;
        public fixed sbyte currency[12];
        public double credit;
        public int margin_call, margin_mode, margin_stopout;
        public double interestrate;
        public int use_swap, news, rights, check_ie_prices, maxpositions, close_reopen, hedge_prohibited, close_fifo,
            hedge_largeleg, margin_type, archive_period, archive_max_balance, stopout_skip_hedged, archive_pending_period;
    }

    /// <summary>
    /// Only the first element is named, and the rest are reached by pointer from it, as
    /// GroupsRequest does, where the real group record declares arrays of 32 and 128 entries.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 32 * 112)] public struct ConGroupSecs { public ConGroupSec first; }
    [StructLayout(LayoutKind.Sequential, Size = 128 * 72)] public struct ConGroupMargins { public ConGroupMargin first; }

    public struct TickInfo
    {
        public int tick_time;
        public double bid, ask;
    }

    public unsafe struct ChartInfo
    {
        public fixed sbyte symbol[12];
        public int period, start, end, timesign, mode;
    }

    [StructLayout(LayoutKind.Sequential, Size = 1936)]
    public unsafe struct ConSymbol
    {
        public fixed sbyte symbol[12];
        public fixed sbyte description[64];
        public fixed sbyte source[12];
        public fixed sbyte currency[12];
        public int Type, Digits, Trade;
        public uint BackgroundColor;
        public int Count, CountOriginal, AllowRealtime, Starting, Expiration, ProfitMode, ProfitReserved, Filter,
            FilterCounter;
        public double FilterLimit;
        public int FilterSmoothing;
        public float FilterReserved;
        public int Logging, Spread, SpreadBalance, Exemode, SwapEnable, SwapType;
        public double SwapLong, SwapShort;
        public int SwapRollover3days;
        public double ContractSize, TickValue, TickSize;
        public int StopsLevel, GtcPendings, MarginMode;
        public double MarginInitial, MarginMaintenance, MarginHedged, MarginDivider, Point, Multiply, BidTickvalue,
            AskTickvalue;
        public int LongOnly, InstantMaxVolume, FreezeLevel, MarginHedgedStrong, ValueDate, QuotesDelay, SwapOpenprice;
    }

    public unsafe struct MarginLevel
    {
        public int Login;
        public fixed sbyte group[16];
        public int Leverage, Updated;
        public double Balance, Equity;
        public int Volume;
        public double Margin, MarginFree, MarginlevelValue;
        public int MarginType, LevelType;
    }

    public unsafe struct SymbolInfo
    {
        public fixed sbyte symbol[12];
        public int Digits, Count, Visible, Type;
        public double Point;
        public int Spread, SpreadBalance, Direction, Updateflag, LastTime;
        public double Bid, Ask, High, Low, Commission;
        public int CommType;
    }

    public unsafe struct DailyReport
    {
        public int m_login, m_report_time;
        public fixed sbyte group[16];
        public fixed sbyte bank[64];
        public double m_balance_prev, m_balance, m_deposit, m_credit, m_profit_closed, m_profit, m_equity, m_margin,
            m_margin_free;
    }

    public unsafe struct ExposureValue
    {
        public fixed sbyte currency[4];
        public double Clients, Coverage;

        /// <summary>The record owns nothing, so its destructor has nothing to release.</summary>
        public void Dispose() { }
    }

    public unsafe struct OnlineRecord
    {
        public int counter, reserved, login;
        public uint ip;
        public fixed sbyte group[16];
    }

    public struct RateInfo
    {
        public int ctm, open, high, low, close;
        public double vol;
    }

    public unsafe struct SymbolSummary
    {
        public fixed sbyte symbol[12];
        public int count, digits, type, orders;
        public long buylots, selllots;
        public double buyprice, sellprice, profit;
        public int cov_orders;
        public long cov_buylots, cov_selllots;
        public double cov_buyprice, cov_sellprice, cov_profit;
    }

    public struct ReportGroupRequest { public int from, to, total; }
    public struct DailyGroupRequest { public int from, to, total, reserved; }

    [StructLayout(LayoutKind.Explicit, Size = 912)]
    public struct ConPluginParam
    {
        [FieldOffset(0)] public ConPlugin plugin;
        [FieldOffset(900)] public int total;
    }
}
