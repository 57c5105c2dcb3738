/*
 * Holds summary text for one account, such as client counts, allocation rule, group, currency,
 * login and balance, for binding. Each setter stores the value and raises PropertyChanged through
 * Notify; only UserName skips the event when the value is unchanged. Unlike the sealed models,
 * this class is public and unsealed, with a protected Notify that a subclass can call for its own
 * properties.
 */
using System;
using System.ComponentModel;

namespace MultiMAMConfigurationTool.Models
{
    public class SummaryDetails : INotifyPropertyChanged
    {
        private string _activeClients = string.Empty;
        private string _allocationRule = string.Empty;
        /// <summary>
        /// The only field without an initial value, so ClientGroup reads null until set, while the
        /// others start empty.
        /// </summary>
        private string _clientGroup;
        private string _depositCurrency = string.Empty;
        private string _inactiveClients = string.Empty;
        private string _login = string.Empty;
        private string _masterBalance = string.Empty;
        private string _userName = string.Empty;

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
        
        #region Properties

        /// <summary>
        /// Client counts are stored as text, not numbers.
        /// </summary>
        public string ActiveClients
        {
            get { return _activeClients; }
            set
            {
                _activeClients = value;
                Notify("ActiveClients");
            }
        }

        public string AllocationRule
        {
            get { return _allocationRule; }
            set
            {
                _allocationRule = value;
                Notify("AllocationRule");
            }
        }

        public string ClientGroup
        {
            get { return _clientGroup; }
            set
            {
                _clientGroup = value;
                Notify("ClientGroup");
            }
        }

        public string DepositCurrency
        {
            get { return _depositCurrency; }
            set
            {
                _depositCurrency = value;
                Notify("DepositCurrency");
            }
        }

        public string InactiveClients
        {
            get { return _inactiveClients; }
            set
            {
                _inactiveClients = value;
                Notify("InactiveClients");
            }
        }

        public string Login
        {
            get { return _login; }
            set
            {
                _login = value;
                Notify("Login");
            }
        }

        /// <summary>
        /// MasterBalance is stored as given, with no numeric formatting.
        /// </summary>
        public string MasterBalance
        {
            get { return _masterBalance; }
            set
            {
                _masterBalance = value;
                Notify("MasterBalance");
            }
        }

        public string UserName
        {
            get { return _userName; }
            set
            {
                // Repeated assignment of the same user name raises no event.
                if (_userName == value) { return; }
                _userName = value;
                Notify("UserName");
            }
        }

        #endregion
        
        /// <summary>
        /// Throws on a null name instead of ignoring it, unlike the other models' Notify; an empty
        /// name still raises the event.
        /// </summary>
        protected void Notify(string propName)
        {
            if (propName == null) { throw new ArgumentNullException("propName"); }
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
    }
}
