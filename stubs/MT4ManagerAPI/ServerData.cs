// Stand-in for the MT4 server's own data: the groups, accounts and closed trades that the manager API stand-in
// serves. Trade times are counted back from the stand-in's clock.
using System;

namespace MT4.Data
{
    public static class ServerData
    {
        public sealed class SymbolMargin { public string Symbol; public double SwapLong, SwapShort, Divider; }
        public sealed class Group { public string Name, Company, Currency; public int Leverage; public double Deposit; public SymbolMargin[] Margins; }
        public sealed class Account { public int Login, Leverage; public string Group; public double Balance, Equity, Margin; }
        public sealed class Trade { public int Order, Login, Command, Volume, OpenTime, CloseTime; public string Symbol; public double OpenPrice, ClosePrice, Profit; }

        private const int Hour = 3600, Day = 24 * Hour;

        /// <summary>The server's clock: seconds since 1970-01-01.</summary>
        public static int Now()
        {
            return (int)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
        }

        public static readonly Group[] Groups =
        {
            new Group { Name = "demoforex", Company = "Demo Broker", Currency = "USD", Leverage = 100, Deposit = 10000,
                Margins = new[] { new SymbolMargin { Symbol = "EURUSD", SwapLong = -0.5, SwapShort = 0.2, Divider = 1 } } },
            new Group { Name = "mam-clients", Company = "Demo Broker", Currency = "EUR", Leverage = 200, Deposit = 5000,
                Margins = new SymbolMargin[0] },
        };

        public static readonly Account[] Accounts =
        {
            new Account { Login = 1001, Group = "demoforex", Leverage = 100, Balance = 10000, Equity = 10250, Margin = 500 },
            new Account { Login = 1002, Group = "demoforex", Leverage = 100, Balance = 2500, Equity = 2400, Margin = 0 },
            new Account { Login = 2001, Group = "mam-clients", Leverage = 200, Balance = 5000, Equity = 5100, Margin = 100 },
        };

        private static readonly int s_start = Now();

        public static readonly Trade[] ClosedTrades =
        {
            new Trade { Order = 501, Login = 1001, Symbol = "EURUSD", Command = 0, Volume = 100, OpenTime = s_start - 3 * Day,
                CloseTime = s_start - 2 * Hour, OpenPrice = 1.0812, ClosePrice = 1.0850, Profit = 380 },
            new Trade { Order = 502, Login = 1002, Symbol = "GBPUSD", Command = 1, Volume = 50, OpenTime = s_start - 5 * Hour,
                CloseTime = s_start - 1 * Hour, OpenPrice = 1.2710, ClosePrice = 1.2690, Profit = 100 },
            new Trade { Order = 503, Login = 1001, Symbol = "USDJPY", Command = 0, Volume = 10, OpenTime = s_start - 40 * Day,
                CloseTime = s_start - 30 * Day, OpenPrice = 149.10, ClosePrice = 150.02, Profit = 61.3 },
            new Trade { Order = 504, Login = 2001, Symbol = "EURUSD", Command = 1, Volume = 20, OpenTime = s_start - 2 * Day,
                CloseTime = s_start - 3 * Hour, OpenPrice = 1.0830, ClosePrice = 1.0845, Profit = -30 },
        };
    }
}
