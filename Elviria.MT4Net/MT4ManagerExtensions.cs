using System;

namespace Elviria.MT4Net {
    public static partial class MT4ManagerExtensions {
        #region New calls
        public static TradeRecordArray LoadClosedTradeTime(this MT4Manager manager, string group, int login, int days, int hours, int minutes, int seconds){
            // Passes false as the final argument of the full overload.
            return LoadClosedTradeTime(manager, group, login, days, hours, minutes, seconds, false);
        }
        #endregion
    }


    /// <summary>
    /// This is not part of plugin.dll SDK, but some additional helper methods.
    /// </summary>
    public static class MT4ManagerHelperExtensions {
        /// <summary>
        /// gets the currency which is used to calculate the profit a trade of this symbol.
        /// If it's profit mode = 0 (forex symbol), it's the 4th-6th char of the symbol (eg. AUDUSD -> USD), else it's symbol.currency
        /// </summary>
        public static String ProfitCurrency(this ConSymbol conSymbol) {
            // Substring(3, 3) throws ArgumentOutOfRangeException when Symbol has fewer than 6
            // characters. Characters after the sixth are ignored, so "EURUSDm" gives "USD".
            if ((int)conSymbol.ProfitMode == 0) {
                return conSymbol.Symbol.Substring(3, 3);
            } else {
                return conSymbol.Currency;
            }
        }

        /// <summary>
        /// gets the currency the first slot of this symbol, like the EUR in EURUSD
        /// If it's profit mode = 0 (forex symbol), it's the 1st-3rd char of the symbol (eg. AUDUSD -> AUD), else it's symbol.currency
        /// </summary>
        public static String BaseCurrency(this ConSymbol conSymbol) {
            if ((int)conSymbol.ProfitMode == 0) {
                // Substring(0, 3) throws when Symbol has fewer than 3 characters. When the profit
                // mode is not 0, this returns the same Currency as ProfitCurrency.
                return conSymbol.Symbol.Substring(0, 3);
            } else {
                return conSymbol.Currency;
            }
        }
    }
}
