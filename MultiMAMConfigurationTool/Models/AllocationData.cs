/*
 * Holds one account's row for binding: login, name and group, money figures, and flags for
 * exclusion, lot factor and risk multiplier. Each setter stores the value and raises
 * PropertyChanged through Notify with no check for an unchanged value, so every assignment
 * refreshes bound views. The four money properties accept invariant-culture numeric strings and
 * keep them as two-decimal text with thousands separators, so a getter may return different text
 * from what was set.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace MultiMAMConfigurationTool.Models
{
    public sealed class AllocationData : INotifyPropertyChanged
    {
        /// <summary>
        /// Money fields start empty and only hold N2 text after their first set.
        /// </summary>
        private string _balance = string.Empty;
        private string _equity = string.Empty;
        private int _excluded = 0;
        private string _freemargin = string.Empty;
        private string _group = string.Empty;
        private string _leverage = string.Empty;
        private int _login;
        private int _lotFactor;
        private string _margin = string.Empty;
        private string _name = string.Empty;
        private bool _riskFactorVisibility;
        /// <summary>
        /// Starts true, unlike the other flags, which start false.
        /// </summary>
        private bool _showFullExc = true;
        private double _riskMultiplierFactor;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Balance
        {
            get { return _balance; }

            set
            {
                // Example: "1234.5" is stored as "1,234.50"; null parses to 0 and gives "0.00",
                // while an empty or non-numeric string throws FormatException, leaving the old
                // value and raising no event.
                _balance = string.Format(
                    CultureInfo.InvariantCulture,
                    "{0:N2}",
                    Convert.ToDouble(value, CultureInfo.InvariantCulture.NumberFormat));
                Notify("Balance");
            }
        }

        public string Equity
        {
            get { return _equity; }

            set
            {
                // Same parse-and-format rule as Balance.
                _equity = string.Format(
                    CultureInfo.InvariantCulture,
                    "{0:N2}",
                    Convert.ToDouble(value, CultureInfo.InvariantCulture.NumberFormat));
                Notify("Equity");
            }
        }

        public int Excluded
        {
            get { return _excluded; }
            set
            {
                _excluded = value;
                Notify("Excluded");
            }
        }

        public string FreeMargin
        {
            get { return _freemargin; }

            set
            {
                // Same parse-and-format rule as Balance.
                _freemargin = string.Format(
                    CultureInfo.InvariantCulture, 
                    "{0:N2}", 
                    Convert.ToDouble(value, CultureInfo.InvariantCulture.NumberFormat));
                Notify("FreeMargin");
            }
        }

        public string Group
        {
            get { return _group; }
            set
            {
                _group = value;
                Notify("Group");
            }
        }

        /// <summary>
        /// Stored as given, with no numeric formatting, unlike Balance.
        /// </summary>
        public string Leverage
        {
            get { return _leverage; }

            set
            {
                _leverage = value;
                Notify("Leverage");
            }
        }
        
        public int Login
        {
            get { return _login; }
            set
            {
                _login = value;
                Notify("Login");
            }
        }

        public int LotFactor
        {
            get { return _lotFactor; }
            set
            {
                _lotFactor = value;
                Notify("LotFactor");
            }
        }

        public string Margin
        {
            get { return _margin; }

            set
            {
                // Same parse-and-format rule as Balance.
                _margin = string.Format(
                    CultureInfo.InvariantCulture,
                    "{0:N2}", 
                    Convert.ToDouble(value, CultureInfo.InvariantCulture.NumberFormat));
                Notify("Margin");
            }
        }
        
        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                Notify("Name");
            }
        }

        public bool RiskFactorVisibility
        {
            get { return _riskFactorVisibility; }
            set
            {
                _riskFactorVisibility = value;
                Notify("RiskFactorVisibility");
            }
        }

        public bool ShowFullExc
        {
            get { return _showFullExc; }
            set
            {
                _showFullExc = value;
                Notify("ShowFullExc");
            }
        }

        /// <summary>
        /// Stored as a double, not formatted text like the money fields.
        /// </summary>
        public double RiskMultiplierFactor
        {
            get { return _riskMultiplierFactor; }
            set
            {
                _riskMultiplierFactor = value;
                Notify("RiskMultiplierFactor");
            }
        }

        /// <summary>
        /// Raises PropertyChanged with this row as sender; an empty name or no subscribers makes it
        /// a no-op. Being public, outside code can also call it to force a refresh.
        /// </summary>
        public void Notify(string propertyName)
        {
            if (string.IsNullOrEmpty(propertyName)) return;
            if (PropertyChanged == null) return;

            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
