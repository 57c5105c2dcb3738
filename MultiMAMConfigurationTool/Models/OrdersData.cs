/*
 * Holds one order's row for binding, with every field kept as a string. Each setter returns early
 * when the incoming text equals the stored text, then stores it and calls Notify.
 * ClientCommission, ProfitLoss and Swap are parsed as invariant-culture numbers and stored as
 * two-decimal text with thousands separators; the other fields are kept as given.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace MultiMAMConfigurationTool.Models
{
    public sealed class OrdersData : INotifyPropertyChanged
    {
        private string clientCommission = string.Empty;
        private string command = string.Empty;
        /// <summary>
        /// Login is text here, unlike the int Login in AllocationData.
        /// </summary>
        private string login = string.Empty;
        private string openPrice = string.Empty;
        private string openTime = string.Empty;
        private string order = string.Empty;
        private string profitLoss = string.Empty;
        private string stopLoss = string.Empty;
        private string swap = string.Empty;
        private string symbol = string.Empty;
        private string takeProfit = string.Empty;
        private string volume = string.Empty;

        public event PropertyChangedEventHandler PropertyChanged;

        public string ClientCommission
        {
            get { return clientCommission; }
            set
            {
                // The guard compares raw input with stored formatted text: with "12.50" stored,
                // setting "12.5" passes, is reformatted to "12.50" and still notifies, while
                // setting "12.50" is skipped.
                if (clientCommission == value)
                    return;

                // null becomes "0.00"; empty or non-numeric text throws FormatException before the
                // field changes.
                clientCommission = string.Format(
                    CultureInfo.InvariantCulture, 
                    "{0:N2}",
                    Convert.ToDouble(value, CultureInfo.InvariantCulture.NumberFormat));
                Notify("ClientCommission");
            }
        }

        public string Command
        {
            get { return command; }
            set
            {
                // Command and the other plain fields use only the equality guard, with no parsing.
                if (command == value)
                    return;

                command = value;
                Notify("Command");
            }
        }

        public string Login
        {
            get { return login; }
            set
            {
                if (login == value)
                    return;

                login = value;
                Notify("Login");
            }
        }

        public string OpenPrice
        {
            get { return openPrice; }
            set
            {
                if (openPrice == value)
                    return;

                // OpenPrice stays unformatted, so it keeps whatever precision the caller supplies.
                openPrice = value;
                Notify("OpenPrice");
            }
        }

        public string OpenTime
        {
            get { return openTime; }
            set
            {
                if (openTime == value)
                    return;

                openTime = value;
                Notify("OpenTime");
            }
        }

        public string Order
        {
            get { return order; }
            set
            {
                if (order == value)
                    return;

                order = value;
                Notify("Order");
            }
        }

        public string ProfitLoss
        {
            get { return profitLoss; }
            set
            {
                if (profitLoss == value)
                    return;

                // Same rule as ClientCommission: "-1234" becomes "-1,234.00".
                profitLoss = string.Format(
                    CultureInfo.InvariantCulture,
                    "{0:N2}",
                    Convert.ToDouble(value, CultureInfo.InvariantCulture.NumberFormat));
                Notify("ProfitLoss");
            }
        }

        public string StopLoss
        {
            get { return stopLoss; }
            set
            {
                if (stopLoss == value)
                    return;

                // Stop-loss and take-profit levels are also kept as given, without N2 rounding.
                stopLoss = value;
                Notify("StopLoss");
            }
        }

        public string Swap
        {
            get { return swap; }
            set
            {
                if (swap == value)
                    return;

                // Same parse-and-format rule; a changed value that fails to parse throws and
                // raises no event.
                swap = string.Format(
                    CultureInfo.InvariantCulture,
                    "{0:N2}",
                    Convert.ToDouble(value, CultureInfo.InvariantCulture.NumberFormat));
                Notify("Swap");
            }
        }

        public string Symbol
        {
            get { return symbol; }
            set
            {
                if (symbol == value)
                    return;

                symbol = value;
                Notify("Symbol");
            }
        }

        public string TakeProfit
        {
            get { return takeProfit; }
            set
            {
                if (takeProfit == value)
                    return;

                takeProfit = value;
                Notify("TakeProfit");
            }
        }

        public string Volume
        {
            get { return volume; }
            set
            {
                if (volume == value)
                    return;

                volume = value;
                Notify("Volume");
            }
        }


        /// <summary>
        /// Public, so callers may raise a refresh by name; empty names and missing subscribers make
        /// it a no-op.
        /// </summary>
        public void Notify(string propertyName)
        {
            if (string.IsNullOrEmpty(propertyName)) return;
            if (PropertyChanged == null) return;

            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
