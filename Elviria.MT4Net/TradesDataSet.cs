/*
 * Declares the types shared by the manager wrapper: integer-backed enums for commands, states,
 * transaction kinds, return codes and server settings, the IPumpingHandler callback interface, and
 * delegate types for pumping and bulk callbacks. Every enum member has an explicit integer, so a
 * cast between int and these types maps to exactly the listed numbers.
 */
namespace Elviria.MT4Net
{
public delegate void BulkDailyHandler(DailyReport report);
public enum ChartMode : int
{
CHART_RANGE_IN = 0, CHART_RANGE_OUT = 1, CHART_RANGE_LAST = 2, 
}
/// <summary>
/// Each value is the period length in minutes. For example, H4 = 4 × 60 = 240, D1 = 24 × 60 = 1440
/// and W1 = 7 × 1440 = 10080, while MN1 = 30 × 1440 = 43200 counts a month as 30 days.
/// </summary>
public enum ChartPeriod : int
{
PERIOD_M1 = 1, PERIOD_M5 = 5, PERIOD_M15 = 15, PERIOD_M30 = 30, 
PERIOD_H1 = 60, PERIOD_H4 = 240, PERIOD_D1 = 1440, PERIOD_W1 = 10080, 
PERIOD_MN1 = 43200, 
}
public enum ClientTradeRights : int
{
TRADE_DENY_NONE = 0, TRADE_DENY_CLOSEBY = 1, TRADE_DENY_MUCLOSEBY = 2, 
}
public enum CloseoutMethod : int
{
CLOSE_OUT_NONE = 0, CLOSE_OUT_HIHI = 1, CLOSE_OUT_LOLO = 2, 
CLOSE_OUT_HILO = 3, CLOSE_OUT_LOHI = 4, CLOSE_OUT_FIFO = 5, 
CLOSE_OUT_LIFO = 6, CLOSE_OUT_INTRDAY_FIFO = 7, 
}
/// <summary>
/// Repeats the first two member names and values of CommisionType. Each enum scopes its own
/// members, so the names do not clash.
/// </summary>
public enum CommisionAgentType : int
{
COMM_TYPE_MONEY = 0, COMM_TYPE_PIPS = 1, 
}
public enum CommisionLotsMode : int
{
COMMISSION_PER_LOT = 0, COMMISSION_PER_DEAL = 1, 
}
public enum CommisionType : int
{
COMM_TYPE_MONEY = 0, COMM_TYPE_PIPS = 1, COMM_TYPE_PERCENT = 2, 
}
public enum DealingMode : int
{
EXECUTION_MANUAL = 0, EXECUTION_AUTO = 1, EXECUTION_ACTIVITY = 2, 
}
public enum DemoAccountType : int
{
DEMO_DISABLED = 0, DEMO_PROLONG = 1, DEMO_FIXED = 2, 
}
/// <summary>
/// The numbering jumps from 4 to 16, so LOG_TYPE_UPDATER and the members after it do not follow on
/// from LOG_TYPE_FULL.
/// </summary>
public enum EnLogType : int
{
LOG_TYPE_STANDARD = 0, LOG_TYPE_LOGINS = 1, LOG_TYPE_TRADES = 2, 
LOG_TYPE_ERRORS = 3, LOG_TYPE_FULL = 4, LOG_TYPE_UPDATER = 16, 
LOG_TYPE_SENDMAIL = 17, LOG_TYPE_FAILOVER = 18, 
}
/// <summary>
/// Matches the parameterless IPumpingHandler callbacks.
/// </summary>
public delegate void GenericPumpingHandler();
public enum GroupCommand : int
{
GROUP_DELETE = 0, GROUP_ENABLE = 1, GROUP_DISABLE = 2, 
GROUP_LEVERAGE = 3, GROUP_SETGROUP = 4, 
}
/// <summary>
/// An implementer must supply all sixteen callbacks. Only the user and trade callbacks receive a
/// record; the others carry no data. The trade callback also gets a TransactionType that tags the
/// record as added, deleted, updated or group-changed.
/// </summary>
public interface IPumpingHandler
{
void OnPumpingStart();
void OnPumpingUpdateSymbols();
void OnPumpingUpdateGroups();
void OnPumpingUpdateUsers(UserRecord user);
void OnPumpingUpdateOnline();
void OnPumpingUpdateBidask();
void OnPumpingUpdateNews();
void OnPumpingUpdateNewsBody();
void OnPumpingUpdateMail();
void OnPumpingUpdateTrades(TradeRecord trade, TransactionType type);
void OnPumpingUpdateRequests();
void OnPumpingUpdatePlugins();
void OnPumpingUpdateActivation();
void OnPumpingUpdateMargincall();
void OnPumpingStop();
void OnPumpingPing();
}
public enum LiveUpdateMode : int
{
LIVE_UPDATE_NO = 0, LIVE_UPDATE_ALL = 1, LIVE_UPDATE_NO_SERVER = 2, 
}
public enum MarginControllingType : int
{
MARGIN_TYPE_PERCENT = 0, MARGIN_TYPE_CURRENCY = 1, 
}
public enum MarginLevelType : int
{
MARGINLEVEL_OK = 0, MARGINLEVEL_MARGINCALL = 1, MARGINLEVEL_STOPOUT = 2, 
}
public enum MonthlyStatementModeType : int
{
MONTHLY_STATEMENT_END_MONTH = 0, MONTHLY_STATEMENT_START_MONTH = 1, 
}
public enum ProfitCalculationMode : int
{
PROFIT_CALC_FOREX = 0, PROFIT_CALC_CFD = 1, PROFIT_CALC_FUTURES = 2, 
}
public delegate void PumpingChangeHandler(int changeCode);
/// <summary>
/// Codes fall into three bands: 0–11 general results, 64–66 account results, and 128–150 trade
/// results. A value of 128 or more therefore names a trade outcome.
/// </summary>
public enum RetCode : int
{
RET_OK = 0, RET_OK_NONE = 1, RET_ERROR = 2, RET_INVALID_DATA = 3, 
RET_TECH_PROBLEM = 4, RET_OLD_VERSION = 5, RET_NO_CONNECT = 6, 
RET_NOT_ENOUGH_RIGHTS = 7, RET_TOO_FREQUENT = 8, RET_MALFUNCTION = 9, 
RET_GENERATE_KEY = 10, RET_SECURITY_SESSION = 11, RET_ACCOUNT_DISABLED = 64, 
RET_BAD_ACCOUNT_INFO = 65, RET_PUBLIC_KEY_MISSING = 66, RET_TRADE_TIMEOUT = 128, 
RET_TRADE_BAD_PRICES = 129, RET_TRADE_BAD_STOPS = 130, RET_TRADE_BAD_VOLUME = 131, 
RET_TRADE_MARKET_CLOSED = 132, RET_TRADE_DISABLE = 133, RET_TRADE_NO_MONEY = 134, 
RET_TRADE_PRICE_CHANGED = 135, RET_TRADE_OFFQUOTES = 136, RET_TRADE_BROKER_BUSY = 137, 
RET_TRADE_REQUOTE = 138, RET_TRADE_ORDER_LOCKED = 139, RET_TRADE_LONG_ONLY = 140, 
RET_TRADE_TOO_MANY_REQ = 141, RET_TRADE_ACCEPTED = 142, RET_TRADE_PROCESS = 143, 
RET_TRADE_USER_CANCEL = 144, RET_TRADE_MODIFY_DENIED = 145, RET_TRADE_CONTEXT_BUSY = 146, 
RET_TRADE_EXPIRATION_DENIED = 147, RET_TRADE_TOO_MANY_ORDERS = 148, RET_TRADE_HEDGE_PROHIBITED = 149, 
RET_TRADE_PROHIBITED_BY_FIFO = 150, 
}
public enum StatementModeType : int
{
STATEMENT_END_DAY = 0, STATEMENT_START_DAY = 1, 
}
/// <summary>
/// Within 0–5, even values are buy kinds and odd values are sell kinds (OP_BUY_LIMIT = 2,
/// OP_SELL_LIMIT = 3). OP_BALANCE and OP_CREDIT follow as 6 and 7.
/// </summary>
public enum TradeCommand : int
{
OP_BUY = 0, OP_SELL = 1, OP_BUY_LIMIT = 2, OP_SELL_LIMIT = 3, 
OP_BUY_STOP = 4, OP_SELL_STOP = 5, OP_BALANCE = 6, OP_CREDIT = 7, 
}
/// <summary>
/// The TS_OPEN_* states use 0–2 and the closed and deleted states use 3–6, so any state of 3 or
/// more is no longer open.
/// </summary>
public enum TradeRecordState : int
{
TS_OPEN_NORMAL = 0, TS_OPEN_REMAND = 1, TS_OPEN_RESTORED = 2, TS_CLOSED_NORMAL = 3, 
TS_CLOSED_PART = 4, TS_CLOSED_BY = 5, TS_DELETED = 6, 
}
/// <summary>
/// TT_PRICES_* take 0–1, the TT_ORDER_* actions take 64–74, and the TT_BR_* actions take 75–83.
/// </summary>
public enum TradeTransactionType : int
{
TT_PRICES_GET = 0, TT_PRICES_REQUOTE = 1, TT_ORDER_IE_OPEN = 64, 
TT_ORDER_REQ_OPEN = 65, TT_ORDER_MK_OPEN = 66, TT_ORDER_PENDING_OPEN = 67, 
TT_ORDER_IE_CLOSE = 68, TT_ORDER_REQ_CLOSE = 69, TT_ORDER_MK_CLOSE = 70, 
TT_ORDER_MODIFY = 71, TT_ORDER_DELETE = 72, TT_ORDER_CLOSE_BY = 73, 
TT_ORDER_CLOSE_ALL = 74, TT_BR_ORDER_OPEN = 75, TT_BR_ORDER_CLOSE = 76, 
TT_BR_ORDER_DELETE = 77, TT_BR_ORDER_CLOSE_BY = 78, TT_BR_ORDER_CLOSE_ALL = 79, 
TT_BR_ORDER_MODIFY = 80, TT_BR_ORDER_ACTIVATE = 81, TT_BR_ORDER_COMMENT = 82, 
TT_BR_BALANCE = 83, 
}
/// <summary>
/// Has the same parameters as IPumpingHandler.OnPumpingUpdateTrades, so that method can be bound to
/// this delegate directly.
/// </summary>
public delegate void TradesPumpingHandler(TradeRecord trade, TransactionType type);
public enum TransactionType : int
{
TRANS_ADD = 0, TRANS_DELETE = 1, TRANS_UPDATE = 2, TRANS_CHANGE_GRP = 3, 
}
public delegate void UserPumpingHandler(UserRecord user);
public delegate void BulkTradesHandler(TradeRecord tradeRecord);
/// <summary>
/// Has the same shape as UserPumpingHandler: a single UserRecord argument.
/// </summary>
public delegate void BulkUsersHandler(UserRecord tradeRecord);
}
