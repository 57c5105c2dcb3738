/*
 * Implements a logon dialog that collects a server address as "ip:port", a user name and a
 * password, then hands them to LogonDataManager and waits for the reply. Startup pre-fills the
 * fields from saved settings and puts one Connection entry, keyed by the address, into
 * connectionsDictionary to show its status in listConnections. CmdLogonClick renames that entry to
 * the typed address, checks the address format and starts the logon. Replies come back through
 * HandleDataManagerMessage: on success the user name, IP and port are saved and the dialog closes
 * with DialogResult true; on failure the entry's status text is changed and the dialog stays open.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using log4net;
using MultiMAMConfigurationTool.Models;

namespace MultiMAMConfigurationTool
{
    //----------------------------------------------------------------------------------------------
    // Defines the <see cref="Logon" />
    //----------------------------------------------------------------------------------------------
    public sealed partial class Logon
    {
        /// <summary>
        /// One logger for the class, named after the declaring type.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        //----------------------------------------------------------------------------------------------
        // Field Declarations
        //----------------------------------------------------------------------------------------------
        private readonly ConnectionsDictionary connectionsDictionary = new ConnectionsDictionary();
        /// <summary>
        /// Binding source for the address and user name boxes, and the source of the address that
        /// CmdLogonClick splits and sends.
        /// </summary>
        private readonly LogonData logonData = new LogonData();

        //----------------------------------------------------------------------------------------------
        // Constructor Declarations - Alphabetical Order
        //----------------------------------------------------------------------------------------------
        public Logon()
        {
            // Parameterless form only builds the controls; Initialize, and with it Startup, still
            // has to be called before the dialog has data.
            InitializeComponent();
        }

        // Creates a Logon window.
        public Logon(Utils.ManagingDirector director)
        {
            InitializeComponent();
            // Initialize ends by calling Startup, so the saved settings and the connection entry
            // are loaded before the window is shown.
            Initialize(director);
        }

        //----------------------------------------------------------------------------------------------
        // Properties - Alphabetical Order
        //----------------------------------------------------------------------------------------------
        public string Address { get; set; }

        /// <summary>
        /// Returns the same string as LogonDataManager.ClassName.
        /// </summary>
        public override string DataManagerClassName
        {
            get
            {
                return "MultiMAMConfigurationTool.LogonDataManager";
            }
        }

        public override string Name
        {
            get
            {
                return "MultiMAMConfigurationTool.Logon";
            }
        }

        /// <summary>
        /// Like Address, set only in CmdLogonClick from the split address and saved as a setting
        /// after a successful logon.
        /// </summary>
        public string Port { get; set; }

        //----------------------------------------------------------------------------------------------
        // Method Declarations - Alphabetical Order
        //----------------------------------------------------------------------------------------------
        public LogonDataManager GetDataManager()
        {
            // The as-cast yields null when DataManager is not a LogonDataManager.
            return DataManager as LogonDataManager;
        }

        /// <summary>
        /// Handles the two messages LogonDataManager posts: "LoginUpdate" carries the raw reply
        /// text and "LogonReject" comes from another data manager. Any other type is only logged.
        /// </summary>
        public override void HandleDataManagerMessage(string type, object data)
        {
            switch (type)
            {
                case "LoginUpdate":
                    var loginUpdateString = data as string;
                    // A null or empty reply is ignored and the dialog stays as it is.
                    if (string.IsNullOrEmpty(loginUpdateString))
                    {
                        break;
                    }

                    // The comparison is case-insensitive: a result tag of "true" or "True" becomes
                    // "TRUE" and counts as success; any other value, including the empty default,
                    // counts as failure.
                    var result = GetDataManager().Director.GetTag(loginUpdateString, Utils.Commands.TagResult, string.Empty);
                    if (result.ToUpper(CultureInfo.InvariantCulture) == "TRUE")
                    {
                        // success !!
                        DialogResult = true;
                        // The settings are saved before CloseUI, and Startup reads them back under
                        // the same keys the next time the dialog opens.
                        SaveSetting(GetDataManager().ClassName, "DefaultUserName", GetDataManager().Director.MasterLogin);
                        SaveSetting(GetDataManager().ClassName, "IP", Address);
                        SaveSetting(GetDataManager().ClassName, "Port", Port);
                        CloseUI(false);
                    }
                    else if (connectionsDictionary.Count > 0)
                    {
                        // Shows the server's description as the status and falls back to a fixed
                        // text when the reply has none.
                        var errorString = GetDataManager().Director.GetTag(loginUpdateString, Utils.Commands.TagDescription, string.Empty);
                        if (string.IsNullOrEmpty(errorString))
                            errorString = "Invalid User/Password";

                        // The entry is looked up by the current address text, the same text
                        // CmdLogonClick used as its new name.
                        connectionsDictionary.ChangeConnectionStatus(txtAddress.Text, errorString);
                    }

                    break;

                case "LogonReject":
                    // Updates only the status text of the entry; the dialog stays open.
                    if (connectionsDictionary.Count > 0)
                    {
                        connectionsDictionary.ChangeConnectionStatus(txtAddress.Text, "Invalid Server");
                    }
                    break;

                default:
                    log.Warn(String.Format(CultureInfo.InvariantCulture, "Unknown Message from Data Manager: {0}", type));
                    break;
            }
        }

        public override void Initialize(Utils.ManagingDirector md)
        {
            base.Initialize(md);

            // A failed load is only reported; Startup still runs, so the dialog opens anyway.
            if (md.UseManagerConnections)
            {
                if (!md.LoadManagerDetails())
                {
                    MessageBox.Show(
                        "Login Error: Manager details could not be loaded",
                        "Login Error",
                        MessageBoxButton.OK,
                        MessageBoxImage.Error);
                }
            }

            Startup();
        }

        public override void Startup()
        {
            base.Startup();

            if (logonData != null)
            {
                // The last user name that logged on successfully, or empty on first use.
                logonData.UserName = GetSetting("DefaultUserName", string.Empty);
                txtUserName.DataContext = logonData;
            }

            var tmpIp = GetSetting("IP", string.Empty);
            var tmpPort = GetSetting("Port", string.Empty);
            if (string.IsNullOrEmpty(tmpIp) || string.IsNullOrEmpty(tmpPort))
            {
                if (logonData != null)
                {
                    logonData.Address = "127.0.0.1:443";
                }
            }
            else
            {
                if (logonData != null)
                {
                    logonData.Address = tmpIp + ":" + tmpPort;
                }
            }

            if (txtAddress != null) txtAddress.DataContext = logonData;

            // Add a new connection to the list
            if (logonData == null) return;
            // The only entry added here, named after the start-up address and shown as not
            // connected until a reply changes its status.
            var connection = new Connection
                {
                    ConnectionName = logonData.Address,
                    ConnectionState = "Not connected"
                };
            if (connectionsDictionary == null) return;
            connectionsDictionary.Add(connection.ConnectionName, connection);
            // The list shows the dictionary's values; ConnectionsPropertyChanged refreshes it when
            // a status changes.
            listConnections.ItemsSource = connectionsDictionary.Values;
            connectionsDictionary.PropertyChanged += ConnectionsPropertyChanged;
        }

        //----------------------------------------------------------------------------------------------
        // Method Declarations - Alphabetical Order
        //----------------------------------------------------------------------------------------------
        private void CmdCancelClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            CloseUI(false);
        }

        //----------------------------------------------------------------------------------------------
        // Method Declarations - Event Handlers - in alphabetical order
        //----------------------------------------------------------------------------------------------
        private void CmdLogonClick(object sender, RoutedEventArgs e)
        {
            if (connectionsDictionary.Count > 0)
            {
                var newName = txtAddress.Text;
                // Get the only item in connectionsDictionary
                var existingName = connectionsDictionary.First().Value;
                if (string.IsNullOrEmpty(newName))
                {
                    newName = "127.0.0.1:443";
                }

                connectionsDictionary.ChangeConnectionName(existingName.ConnectionName, newName);
            }

            // An empty box stops the logon, even though the entry has already been renamed to the
            // default.
            if (txtAddress.Text.Length == 0)
            {
                MessageBox.Show(
                    "IP/Port cannot be empty. Usage: [ipaddress]:[port]",
                    "Info",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                return;
            }

            var aspect = logonData.Address.Split(':');
            var aspects = aspect.Count();

            if (aspects != 2)
            {
                MessageBox.Show(
                    "IP/Port cannot be empty. Usage: [ipaddress]:[port]",
                    "Info",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                return;
            }

            var tmpAddress = aspect[0];
            var tmpPort = aspect[1];

            // The split parts are kept only so they can be saved as settings after a successful
            // logon.
            Address = tmpAddress;
            Port = tmpPort;
            // Sends the whole "ip:port" string along with the user name and the password box
            // contents; the reply arrives later through HandleDataManagerMessage.
            GetDataManager().LogonToConnection(logonData.Address, logonData.UserName, txtPassword.Password);
        }

        private void ConnectionsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (listConnections.Dispatcher.CheckAccess() == false)
            {
                // Invoke runs this same handler on the list's UI thread and blocks the caller
                // until it finishes; in that second call CheckAccess is true.
                listConnections.Dispatcher.Invoke(DispatcherPriority.Normal, new PropertyChangedEventHandler(ConnectionsPropertyChanged), sender, e);
            }
            else
            {
                switch (e.PropertyName)
                {
                    case "ConnectionState":
                        // Only status changes refresh the list; other property names are ignored.
                        listConnections.Items.Refresh();
                        break;
                }
            }
        }

        private void LogonDialogLoaded(object sender, RoutedEventArgs e)
        {
            // Focuses the first empty field: address, then user name, otherwise the password.
            if (logonData.Address.Length == 0)
            {
                txtAddress.Focus();
            }
            else
            {
                if (logonData.UserName.Length == 0)
                {
                    txtUserName.Focus();
                }
                else
                {
                    txtPassword.Focus();
                }
            }
        }

        //----------------------------------------------------------------------------------------------
        // LogonData class
        //----------------------------------------------------------------------------------------------
        private class LogonData : INotifyPropertyChanged
        {
            //----------------------------------------------------------------------------------------------
            // Field Declarations
            //----------------------------------------------------------------------------------------------
            private string address = string.Empty;
            /// <summary>
            /// Both fields start empty, so the Length checks in LogonDialogLoaded work before any
            /// value is set.
            /// </summary>
            private string userName = string.Empty;

            //----------------------------------------------------------------------------------------------
            // Properties - Alphabetical Order
            //----------------------------------------------------------------------------------------------
            public string Address
            {
                get
                {
                    return address;
                }

                set
                {
                    address = value;
                    // Notifies on every set, even when the value is unchanged.
                    Notify("Address");
                }
            }

            public string UserName
            {
                get
                {
                    return userName;
                }

                set
                {
                    userName = value;
                    Notify("UserName");
                }
            }

            //----------------------------------------------------------------------------------------------
            // Method Declarations - Alphabetical Order
            //----------------------------------------------------------------------------------------------
            private void Notify(string propName)
            {
                // The event is null while nothing has subscribed to it, for example before the
                // dialog binds to the object.
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(propName));
                }
            }

            //----------------------------------------------------------------------------------------------
            // Events - (i.e. INotifyPropertyChanged stuff)
            //----------------------------------------------------------------------------------------------
            public event PropertyChangedEventHandler PropertyChanged;
        }
    }
}
