/*
 * Runs the login dialog: it restores the saved server address and username, checks what the user
 * typed, asks the data manager to log on, and closes only when the manager reports success or the
 * user cancels. The director constructor loads branding images, then calls Initialize, which runs
 * Startup. Startup binds the text boxes to a LogonData object and registers one Connection entry
 * keyed by the address. LogIn renames that entry to the typed server text, so the failure statuses
 * that HandleDataManagerMessage later writes against the same text reach it. Status messages go
 * through DisplayStatusMessage and revert to "Ready" after five seconds.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Windows.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.IO;
using System.ComponentModel;
using MultiMAMConfigurationTool;
using MultiMAMConfigurationTool.Models;
using MultiMAMConfigurationTool.Utils;
using log4net;
using System.Globalization;

namespace MultiMAMConfigurationTool
{
    /// <summary>
    /// Interaction logic for LogOnV2.xaml
    /// </summary>
    public sealed partial class LogOnV2 : WpfBaseWindow
    {
        #region Loggers
        /// <summary>
        /// One static logger, named after this class and shared by every instance of the window.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #endregion

        #region Globals
        /// <summary>
        /// Holds the connection entries keyed by address. Startup adds the only entry, LogIn
        /// renames it to the current server text, and failure replies set its status under that
        /// same text.
        /// </summary>
        private readonly ConnectionsDictionary connectionsDictionary = new ConnectionsDictionary();
        /// <summary>
        /// Data context for the server and username text boxes; Address holds the combined
        /// "host:port" text that LogIn later splits.
        /// </summary>
        private readonly LogonData logonData = new LogonData();
        /// <summary>
        /// Keeps a status message on screen for five seconds before the tick handler puts back
        /// "Ready"; each new message restarts the countdown.
        /// </summary>
        private DispatcherTimer resetStatusTimer = new DispatcherTimer();
        #endregion

        #region LogonData
        /// <summary>
        /// Change-notifying holder for the address and username that the text boxes bind to.
        /// </summary>
        private class LogonData : INotifyPropertyChanged
        {
            private PropertyChangedEventHandler propertyChanged;
            #region INotifyPropertyChanged Members

            /// <summary>
            /// Subscribing and unsubscribing use a compare-exchange loop, so two threads changing
            /// the handler list at once cannot drop each other's handler.
            /// </summary>
            public event PropertyChangedEventHandler PropertyChanged
            {
                add
                {
                    PropertyChangedEventHandler handler = propertyChanged;
                    PropertyChangedEventHandler compareHandler;
                    do
                    {
                        compareHandler = handler;
                        PropertyChangedEventHandler newHandler = (PropertyChangedEventHandler)Delegate.Combine(compareHandler, value);
                        // CompareExchange writes only if the field still holds compareHandler, and
                        // it returns the value it found; if another thread changed the field in
                        // between, the loop retries with that newer value.
                        handler = System.Threading.Interlocked.CompareExchange(ref propertyChanged, newHandler, compareHandler);
                    } while (handler != compareHandler);
                }
                remove
                {
                    PropertyChangedEventHandler handler = propertyChanged;
                    PropertyChangedEventHandler compareHandler;
                    do
                    {
                        compareHandler = handler;
                        PropertyChangedEventHandler newHandler = (PropertyChangedEventHandler)Delegate.Remove(compareHandler, value);
                        handler = System.Threading.Interlocked.CompareExchange(ref propertyChanged, newHandler, compareHandler);
                    } while (handler != compareHandler);
                }
            }

            #endregion

            public string Address
            {
                get { return address; }
                // Every assignment raises the notification, even when the value is unchanged.
                set { address = value; Notify("Address"); }
            }

            public string UserName
            {
                get { return userName; }
                set { userName = value; Notify("UserName"); }

            }

            /// <summary>
            /// Raises PropertyChanged with the given name, and does nothing while nobody is
            /// subscribed.
            /// </summary>
            void Notify(string propName)
            {
                if (propertyChanged != null)
                {
                    propertyChanged(this, new PropertyChangedEventArgs(propName));
                }
            }

            #region Local vars
            /// <summary>
            /// Both fields start empty rather than null, so the Length and equality checks
            /// elsewhere work before any value is set.
            /// </summary>
            private string address = string.Empty;

            private string userName = string.Empty;
            #endregion
        }
        #endregion

        #region LogOnV2
        /// <summary>
        /// Builds only the XAML controls. Without Initialize, the saved settings, bindings, timer
        /// handler and connection entry that Startup sets up are never created.
        /// </summary>
        public LogOnV2()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The icon and the image are loaded in separate try blocks, so a missing or broken file is
        /// only logged and the window still opens.
        /// </summary>
        public LogOnV2(ManagingDirector director)
        {
            InitializeComponent();
            
            // Load white label images
            try
            {
                // Set the window icon
                Uri iconUri = new Uri(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "applicationIcon.ico"), UriKind.Absolute);
                // BitmapFrame.Create throws when the file is missing or unreadable; the catch
                // below logs that and keeps the default icon.
                this.Icon = BitmapFrame.Create(iconUri);
            }
            catch (Exception ex)
            {
                log.Error("Error loading applicationIcon.ico: " + ex.Message);
            }

            try
            {
                // Load application image with proper error handling
                LoadApplicationImage();
            }
            catch (Exception ex)
            {
                log.Error("Error loading white label images: " + ex.Message);
            }

            // Called last, so the controls and images are ready before settings are loaded into
            // them.
            Initialize(director);
        }

        /// <summary>
        /// The branding image is shown at 65 units high only when the file exists and is longer
        /// than zero bytes. A missing or empty file sets the height to 0, so the image takes no
        /// vertical space.
        /// </summary>
        private void LoadApplicationImage()
        {
            string applicationImagePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ApplicationImage_185x65.png");

            if (File.Exists(applicationImagePath))
            {
                // Get file size to check if it's greater than 0 bytes
                FileInfo fileInfo = new FileInfo(applicationImagePath);
                long fileSize = fileInfo.Length;

                if (fileSize > 0)
                {
                    // File exists and has content, set the height and load the image
                    ApplicationImage.Height = 65;  // Set height to specified value
                    // ImageSourceConverter turns the file path into an image; the "as" cast leaves
                    // Source null if the converter returns some other type.
                    ApplicationImage.Source = new ImageSourceConverter().ConvertFromString(applicationImagePath) as ImageSource;
                }
                else
                {
                    // File exists but is empty (0 bytes), set height to 0
                    ApplicationImage.Height = 0;
                }
            }
            else
            {
                // File doesn't exist, set height to 0
                ApplicationImage.Height = 0;
            }
        }

        /// <summary>
        /// Hidden keeps the image's layout space, whereas Collapsed would give that space back.
        /// </summary>
        private void LoadSmallImages()
        {
            // Ensure ApplicationImage is hidden in alternative theme
            ApplicationImage.Visibility = Visibility.Hidden;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Address and Port are filled from the split server text in LogIn and saved as settings
        /// after a successful login.
        /// </summary>
        public String Address { get; set; }
        public override string DataManagerClassName { get { return "MultiMAMConfigurationTool.LogonDataManager"; } }

        public override string Name  { get { return "MultiMAMConfigurationTool.Logon"; } }

        public String Port { get; set; }
        #endregion

        #region Methods

        /// <summary>
        /// Returns null when the base window's DataManager is not a LogonDataManager.
        /// </summary>
        public LogonDataManager GetDataManager()
        {
            return DataManager as LogonDataManager;
        }

        /// <summary>
        /// Handles replies from the data manager, chosen by the message type string.
        /// </summary>
        public override void HandleDataManagerMessage(string type, object data)
        {
            switch (type)
            {
                case "LoginUpdate":
                    // A payload that is not a string, or is empty, is ignored.
                    string strLoginResponse = data as string;
                    if (String.IsNullOrEmpty(strLoginResponse))
                    {
                        return;
                    }

                    log.Error("LoginUpdate: data (message) = " + data.ToString());
                    // This plain substring check shows a direct message; the failure branch below
                    // may then replace it with the connection's new status.
                    if (data.ToString().Contains("Invalid Password"))
                    {
                        DisplayStatusMessage("Invalid Password");
                    }

                    // Reads the result tag from the response text, falling back to an empty string
                    // when the tag is absent.
                    var response = GetDataManager().Director.GetTag(
                        strLoginResponse, 
                        Commands.TagResult, 
                        string.Empty);

                    log.Info("LoginUpdate: result = " + response.ToString());

                    // The comparison ignores case, so "true" and "True" both count as success; any
                    // other value, including the empty fallback, is treated as a failure.
                    if (response.ToUpper(CultureInfo.InvariantCulture) == "TRUE")
                    {
                        // We're logged in
                        DialogResult = true;
                        // The username saved is the director's MasterLogin, not the text box
                        // value. IP and Port come from LogIn's split, and Startup reads all three
                        // back the next time the window opens.
                        SaveSetting(GetDataManager().ClassName, "DefaultUserName",
                            GetDataManager().Director.MasterLogin);
                        SaveSetting(GetDataManager().ClassName, "IP", Address);
                        SaveSetting(GetDataManager().ClassName, "Port", Port);

                        // DialogResult is set before CloseUI, so the caller sees true.
                        CloseUI(false);
                    }
                    else
                    {
                        // We ain't in...
                        if (connectionsDictionary.Count > 0)
                        {
                            // Uses the reply's description as the failure text; if it is empty,
                            // falls back to "Invalid User/Password".
                            var description = GetDataManager().Director.GetTag(
                                strLoginResponse, 
                                Commands.TagDescription, 
                                string.Empty);
                            if (String.IsNullOrEmpty(description))
                                description = "Invalid User/Password";
                            // The entry is found by the current server text, which LogIn made the
                            // connection's name.
                            connectionsDictionary.ChangeConnectionStatus(
                                Login_Server_TxBx.Text,
                                description);
                        }
                    }
                    break;
                // A rejected logon marks the same connection entry "Invalid Server".
                case "LogonReject":
                    if (connectionsDictionary.Count > 0)
                    {
                        connectionsDictionary.ChangeConnectionStatus(
                            Login_Server_TxBx.Text,
                            "Invalid Server");
                    }
                    break;
                default:
                    // Unknown message types are only logged; the window state does not change.
                    log.Warn(String.Format(CultureInfo.InvariantCulture, "Unknown Message from Data Manager: {0}", type));
                    break;
            }
        }

        // This is the threaded call to get the background manager's details!
        public override void Initialize(ManagingDirector md)
        {
            base.Initialize(md);

            // Load the manager's details.
            if (md.UseManagerConnections && !md.LoadManagerDetails())
            {
                // The error is shown only when manager connections are in use and loading fails,
                // and Startup still runs afterwards.
                MessageBox.Show("Login Error: Manager details could not be loaded", "Login Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            Startup();
        }

        /// <summary>
        /// Fires once per message, because it stops itself. InvalidateRequerySuggested makes WPF
        /// re-check command CanExecute states after the status change.
        /// </summary>
        private void resetStatusTimer_Tick(object sender, EventArgs e)
        {
            Login_Status_TxBx.Content = "Ready";
            resetStatusTimer.Stop();
            CommandManager.InvalidateRequerySuggested();
        }

        public override void Startup()
        {
            base.Startup();

            // Status reset timer
            resetStatusTimer.Tick += new EventHandler(resetStatusTimer_Tick);
            resetStatusTimer.Interval = new TimeSpan(0, 0, 5);  // Five seconds

            // Initialize and populate the login controls
            if (logonData != null)
            {
                // The saved username, or an empty string, fills the username box through the
                // binding.
                logonData.UserName = GetSetting("DefaultUserName", string.Empty);
                Login_Username_TxBx.DataContext = logonData;
            }

            // Get the IP address
            string _ip = GetSetting("IP", string.Empty);
            string _port = GetSetting("Port", string.Empty);

            if (String.IsNullOrEmpty(_ip) || String.IsNullOrEmpty(_port))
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
                    logonData.Address = _ip + ":" + _port;
                }
            }

            if (Login_Server_TxBx != null)
            {
                Login_Server_TxBx.DataContext = logonData;
            }

            if (logonData == null)
            {
                return;
            }
            // The single entry is named after the starting address, so later renames and status
            // changes can find it.
            var connection = new Connection
            {
                ConnectionName = logonData.Address,
                ConnectionState = "Not connected"
            };

            if (connectionsDictionary == null)
            {
                return;
            }
            connectionsDictionary.Add(connection.ConnectionName, connection);
            // The handler is attached after the entry is added, so state changes from then on
            // appear as status messages.
            connectionsDictionary.PropertyChanged += ConnectionsPropertyChanged;
        }

        private void Login_QM_Img_MouseUp(object sender, MouseButtonEventArgs e)
        {
            Login_QM_MouseUp((Image)sender);
        }

        /// <summary>
        /// Opens the image's own ToolTip, anchored to the image, when it is clicked; mouse leave
        /// closes it.
        /// </summary>
        private void Login_QM_MouseUp(Image actionImage)
        {
            ToolTip tooltip = actionImage.ToolTip as ToolTip;
            tooltip.PlacementTarget = actionImage;
            tooltip.IsOpen = true; // show our ToolTip
        }

        private void Login_QM_Img_MouseLeave(object sender, MouseEventArgs e)
        {
            Login_QM_MouseLeave((Image)sender);
        }

        private void Login_QM_MouseLeave(Image actionImage)
        {
            ToolTip tooltip = actionImage.ToolTip as ToolTip;
            tooltip.IsOpen = false; // hide our ToolTip
        }

        /// <summary>
        /// The button image's mouse-up starts a login directly, without the opacity restore that
        /// Login_OK_MouseUp adds.
        /// </summary>
        private void Login_OK_BtnImg_MouseUp(object sender, MouseButtonEventArgs e)
        {
            LogIn();
        }

        private void Login_OK_MouseUp(Image actionImage)
        {
            Main_Toolbox_ImageFadeIn(actionImage);
            LogIn();
        }

        private void LogIn()
        {
            string address;
            Connection connection;
            if (connectionsDictionary.Count > 0)
            {
                address = Login_Server_TxBx.Text;
                connection = connectionsDictionary.First().Value;

                if (string.IsNullOrEmpty(address))
                {
                    address = "127.0.0.1:443";
                }

                connectionsDictionary.ChangeConnectionName(connection.ConnectionName, address);
            }

            if (Login_Server_TxBx.Text.Length == 0)
            {
                DisplayStatusMessage(@"Server details must be supplied");
                return;
            }

            // Address must split into exactly two parts: "host:443" passes, while "host" or text
            // with more than one colon is rejected.
            var components = logonData.Address.Split(':');
            if (components.Count() != 2)
            {
                DisplayStatusMessage(@"Server address not recognised");
                return;
            }

            if (logonData.UserName == string.Empty)
            {
                DisplayStatusMessage(@"Username not supplied");
                return;
            }

            if (Login_Password_PwdBx.Password == string.Empty)
            {
                DisplayStatusMessage(@"Password not supplied");
                return;
            }

            // Kept so that a later successful LoginUpdate can save them as the IP and Port
            // settings.
            Address = components[0];
            Port = components[1];

            DisplayStatusMessage("Logging in...");
            // The window stays open here; it closes only when HandleDataManagerMessage gets a TRUE
            // result or the user cancels.
            GetDataManager().LogonToConnection(logonData.Address, logonData.UserName, Login_Password_PwdBx.Password);
        }

        private void Login_Cancel_BtnImg_MouseUp(object sender, MouseButtonEventArgs e)
        {
            CancelAndExit();
        }

        private void Login_Cancel_MouseUp(Image actionImage)
        {
            Main_Toolbox_ImageFadeIn(actionImage);
            CancelAndExit();
        }

        /// <summary>
        /// Sets DialogResult to false before closing, so the caller can tell a cancel from a
        /// successful login.
        /// </summary>
        private void CancelAndExit()
        {
            DialogResult = false;
            CloseUI(false);
        }

        private delegate void DisplayStatusMessageDelegate(String statusMessage);
        /// <summary>
        /// Safe to call from any thread. On the UI thread it sets the text and restarts the timer;
        /// from another thread it calls itself through Dispatcher.Invoke and waits until the UI
        /// thread has run it.
        /// </summary>
        private void DisplayStatusMessage(String statusMessage)
        {
            log.Info(statusMessage);

            if (Login_Status_TxBx.Dispatcher.CheckAccess())
            {
                Login_Status_TxBx.Content = statusMessage;
                // Stopping before starting restarts the five-second countdown, so the newest
                // message gets its full display time.
                resetStatusTimer.Stop();

                resetStatusTimer.Start();
            }
            else
            {
                Login_Status_TxBx.Dispatcher.Invoke(new DisplayStatusMessageDelegate(DisplayStatusMessage), statusMessage);
            }
        }

        /// <summary>
        /// Puts focus on the first empty field (server, then username); when both are filled, it
        /// goes to the password.
        /// </summary>
        private void Login_Wdw_Loaded(object sender, RoutedEventArgs e)
        {
            if (logonData.Address.Length == 0)
            {
                Login_Server_TxBx.Focus();
            }
            else if (logonData.UserName.Length == 0)
            {
                Login_Username_TxBx.Focus();
            }
            else
            {
                Login_Password_PwdBx.Focus();
            }
        }

        /// <summary>
        /// Pressing Enter in a field wired to this handler submits the login.
        /// </summary>
        private void Login_LogIn_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Return)
            {
                LogIn();
            }
        }

        /// <summary>
        /// Pressing Enter moves focus to the next control instead of submitting.
        /// </summary>
        private void Login_NextControl_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Return)
            {
                Login_NextControl();
            }
        }

        /// <summary>
        /// Moves keyboard focus to the next element in tab order; nothing happens if the focused
        /// element is not a UIElement.
        /// </summary>
        private void Login_NextControl()
        {
            TraversalRequest tRequest = new TraversalRequest(FocusNavigationDirection.Next);

            // Gets the element with keyboard focus.
            UIElement keyboardFocusedElement = Keyboard.FocusedElement as UIElement;

            // Change keyboard focus.
            if (keyboardFocusedElement != null)
            {
                keyboardFocusedElement.MoveFocus(tRequest);
            }
        }

        /// <summary>
        /// Pressing Enter on the Cancel image closes the dialog like a click.
        /// </summary>
        private void Login_Cancel_BtnImg_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Return)
            {
                CancelAndExit();
            }
        }

        /// <summary>
        /// Non-empty text is copied into Address. A cleared box is refilled with the last address,
        /// which raises this handler again and copies the same value back.
        /// </summary>
        private void Login_Server_TxBx_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (Login_Server_TxBx.Text != "")
            {
                logonData.Address = Login_Server_TxBx.Text;
            }
            else
            {
                Login_Server_TxBx.Text = logonData.Address;
            }
        }

        /// <summary>
        /// Keeps UserName in step on every keystroke, so LogIn's empty check sees the current text.
        /// </summary>
        private void Login_Username_TxBx_TextChanged(object sender, TextChangedEventArgs e)
        {
            logonData.UserName = Login_Username_TxBx.Text;
        }

        /// <summary>
        /// Dims the pressed image; releasing the mouse over it or leaving it restores full opacity.
        /// </summary>
        private void Login_OKCancel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Main_Toolbox_ImageFadeOut((Image)sender);
        }

        // Set the opacity of the selected image so it appears faded ("on/highlighted/selected"):
        private void Main_Toolbox_ImageFadeOut(Image actionImage)
        {
            // 0.75 opacity shows the pressed state until Main_Toolbox_ImageFadeIn sets it back to
            // 1.0.
            actionImage.Opacity = 0.75;
        }

        // Set the opacity of the selected image so it appears unfaded ("off/unhighlighted/unselected"):
        private void Main_Toolbox_ImageFadeIn(Image actionImage)
        {
            actionImage.Opacity = 1.0;
        }
        private void Login_OKCancel_MouseLeave(object sender, MouseEventArgs e)
        {
            Login_OKCancel_MouseLeave((Image)sender);
        }

        private void Login_OKCancel_MouseLeave(Image actionImage)
        {
            Main_Toolbox_ImageFadeIn(actionImage);
        }

        /// <summary>
        /// Only ConnectionState changes are shown, using the sender's new state as the status
        /// message; other property names are ignored.
        /// </summary>
        private void ConnectionsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // document propertyName here to find which property. It is useful to declare and
            // use constants.
            switch (e.PropertyName)
            {
                case "ConnectionState":
                    var connection = sender as Connection;
                    DisplayStatusMessage(connection.ConnectionState);
                    break;
            }
        }

        /// <summary>
        /// The three test buttons show the data manager's result for connect, manager login and
        /// ping in a message box.
        /// </summary>
        private void TestConnectBtn_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("Connect: " + GetDataManager().TestConnect(), "Connect", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        private void TestManagerLoginBtn_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("Manager Login: " + GetDataManager().TestManagerLogin(), "Manager Login", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        private void TestPingBtn_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("Ping: " + GetDataManager().PingManager(), "Ping", MessageBoxButton.OK, MessageBoxImage.Error);
        }
        #endregion
    }
}
