/*
 * Hosts the main configuration window. Initialization binds the window to its title and version
 * data and to a shared master-account summary, then opens MainWindowV2 modally and blocks until
 * that dialog closes. The data manager posts messages to HandleDataManagerMessage, which fills the
 * summary, retitles the window and forwards the allocation rule to the allocations data manager.
 * On load, a background worker asks the data manager to query allocation settings and master
 * orders while a busy indicator shows. Closing runs Shutdown, which tears down whichever of the
 * three hosted list controls exist, and then ends the whole application.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Windows;
using log4net;
using MultiMAMConfigurationTool.Models;
using MultiMAMConfigurationTool.Utils;
using Application = System.Windows.Application;

namespace MultiMAMConfigurationTool
{
    public sealed partial class MainWindow : WpfBaseWindow
    {
        #region Local Variables

        /// <summary>
        /// Each hosted list control stays null until its Create method succeeds and is reset to
        /// null by its Delete method, so a null field means there is nothing to shut down or
        /// remove.
        /// </summary>
        private AllocationsUserControl _allocationsUserControlList;
        private MasterOrdersUserControl _masterOrdersUserControlList;
        private SubOrdersUserControl _subOrdersUserControlList;

        private static readonly ILog log =
            LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly MainWindowData _mainWindowData = new MainWindowData();
        /// <summary>
        /// Static, so every MainWindow instance shares one summary; gridMasterOverview binds to it,
        /// and message handling updates its properties in place rather than replacing it, which
        /// keeps that binding on the same object.
        /// </summary>
        private static readonly SummaryDetails _masterSummary = new SummaryDetails();

        #endregion

        #region Constructors

        public MainWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Requires a director; Initialize here does not return until the MainWindowV2 dialog it
        /// opens is closed.
        /// </summary>
        public MainWindow(ManagingDirector director)
        {
            if (director == null)
            {
                throw new ArgumentNullException("director");
            }

            InitializeComponent();
            Initialize(director);
        }

        #endregion

        #region Properties

        public override string DataManagerClassName
        {
            get { return "MultiMAMConfigurationTool.MainWindowDataManager"; }
        }

        public bool IsClosed { get; set; }

        public override string Name
        {
            get { return "MultiMAMConfigurationTool.MainWindow"; }
        }

        #endregion

        #region Public Methods

        public MainWindowDataManager GetDataManager()
        {
            return DataManager as MainWindowDataManager;
        }

        /// <summary>
        /// Dispatches a message posted by the data manager by its type string; both arguments must
        /// be non-null even for types that would ignore data, and unknown types are only logged.
        /// </summary>
        public override void HandleDataManagerMessage(string type, object data)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            switch (type)
            {
                case "SummaryDetailsResponse":
                    {
                        // If data is not a SummaryDetails, the summary keeps its previous values,
                        // but the title update and the allocation-rule message below still run
                        // using them.
                        var details = data as SummaryDetails;
                        if (details != null)
                        {
                            PopulateSummaryDetails(details);
                        }
                        // Builds on the current title, so each response adds another prefix: with
                        // login 1001 and title "Config Tool (v.1.2.3.4)" the result is "1001 -
                        // Config Tool (v.1.2.3.4)".
                        _mainWindowData.Title =
                            string.Format(CultureInfo.InvariantCulture, "{0} - {1}",
                                                          _masterSummary.Login, _mainWindowData.Title);

                        // Runs after the summary is refreshed, so the sibling manager addressed as
                        // "<Assembly>.AllocationsDataManager" receives the newly stored allocation
                        // rule.
                        GetDataManager().Director.SendMessageToDataManager(
                            string.Format(CultureInfo.InvariantCulture, "{0}.{1}",
                            GetDataManager().Assembly, "AllocationsDataManager"),
                            "UpdateAllocationRule", _masterSummary.AllocationRule);
                    }
                    break;

                case "UpdateActiveInactiveLabels":
                    {
                        // Item1 is treated as the total and Item2 as the inactive count; for (10,
                        // 3) the labels become inactive "3" and active "7". A payload of another
                        // type is ignored.
                        var pair = data as Tuple<int, int>;
                        if (pair != null)
                        {
                            _masterSummary.InactiveClients = pair.Item2.ToString(CultureInfo.InvariantCulture);
                            _masterSummary.ActiveClients = (pair.Item1 - pair.Item2).ToString(CultureInfo.InvariantCulture);
                        }
                    }
                    break;

                case "UpdateMasterBalance":
                    _masterSummary.MasterBalance = data.ToString();
                    break;

                default:
                    log.Warn(string.Format(CultureInfo.InvariantCulture,
                        "Unknown Message from Data Manager: {0}", type));
                    break;
            }
        }

        /// <summary>
        /// Order matters: base initialization comes first, then the bindings and title, and the
        /// modal MainWindowV2 last, since ShowDialog blocks until that dialog is closed and only
        /// then is IsClosed set.
        /// </summary>
        public override void Initialize(ManagingDirector md)
        {
            if (md == null)
            {
                throw new ArgumentNullException("md");
            }

            base.Initialize(md);

            DataContext = _mainWindowData;

            gridMasterOverview.DataContext = _masterSummary;

            //--- Set this window's Title

            Version version = Assembly.GetEntryAssembly().GetName().Version;

            _mainWindowData.Version = string.Format(CultureInfo.InvariantCulture,
                "{0}.{1}.{2}.{3}", version.Major, version.Minor, version.Build, version.Revision);

            _mainWindowData.Title =
                string.Format(CultureInfo.InvariantCulture, "Config Tool (v.{0})", _mainWindowData.Version);

            var mainWindow = new MainWindowV2();
            mainWindow.ShowDialog();

            IsClosed = true;
        }

        /// <summary>
        /// Shuts down and detaches each created list control before the base shutdown; each Delete
        /// call returns early if its control was never created.
        /// </summary>
        public override void Shutdown()
        {
            DeleteAllocationsListControl();
            DeleteMasterOrdersDataListControl();
            DeleteSubOrdersDataListControl();

            base.Shutdown();
        }

        public override void WindowOnClosing()
        {
            Shutdown();

            Application.Current.Shutdown();

            base.WindowOnClosing();
        }
        #endregion

        #region Local Methods

        /// <summary>
        /// Copies every field into the shared static summary rather than replacing the object, so
        /// the existing grid binding sees the new values.
        /// </summary>
        private static void PopulateSummaryDetails(SummaryDetails details)
        {
            if (details == null)
            {
                throw new ArgumentNullException("details");
            }

            _masterSummary.Login = details.Login;

            _masterSummary.UserName = details.UserName;

            _masterSummary.ClientGroup = details.ClientGroup;

            _masterSummary.DepositCurrency = details.DepositCurrency;

            _masterSummary.ActiveClients = details.ActiveClients;

            _masterSummary.InactiveClients = details.InactiveClients;

            _masterSummary.MasterBalance = details.MasterBalance;

            _masterSummary.AllocationRule = details.AllocationRule;
        }

        /// <summary>
        /// Does nothing if the control already exists; if CreateControl returns something that is
        /// not an AllocationsUserControl, the field stays null and nothing is added to the holder.
        /// </summary>
        private void CreateAllocationsListControl(ManagingDirector md)
        {
            if (_allocationsUserControlList != null)
            {
                //--- Already created, just bail out.
                return;
            }
            _allocationsUserControlList =
                CreateControl("Multiple Allocation Manager", "MultiMAMConfigurationTool.AllocationsUserControl", null) as AllocationsUserControl;

            if (_allocationsUserControlList == null)
            {
                return;
            }

            // The header is shown unless the GUI setting is "no" in any letter case; a missing
            // setting defaults to "yes".
            string includeHeaderVisible = md.GetSetting("GUI", "IncludeHeaderVisible", "yes");
            _allocationsUserControlList.SetIncludeVisibility(includeHeaderVisible.ToLowerInvariant() != "no");

            AllocationsUIHolder.Children.Add(_allocationsUserControlList);
        }

        private void CreateMasterOrdersDataListControl()
        {
            if (_masterOrdersUserControlList != null)
            {
                //--- Already created, just bail out.
                return;
            }
            _masterOrdersUserControlList =
                CreateControl("Multiple Allocation Manager", "MultiMAMConfigurationTool.MasterOrdersUserControl", null) as MasterOrdersUserControl;

            if (_masterOrdersUserControlList == null)
            {
                return;
            }

            MasterOrdersDataUIHolder.Children.Add(_masterOrdersUserControlList);
        }

        private void CreateSubOrdersDataListControl(ManagingDirector md)
        {
            if (_subOrdersUserControlList != null)
            {
                //--- Already created, just bail out.
                return;
            }
            _subOrdersUserControlList =
                CreateControl("Multiple Allocation Manager", "MultiMAMConfigurationTool.SubOrdersUserControl", null) as SubOrdersUserControl;

            if (_subOrdersUserControlList == null)
            {
                return;
            }

            // Same IncludeHeaderVisible rule as the allocations control.
            string includeHeaderVisible = md.GetSetting("GUI", "IncludeHeaderVisible", "yes");
            _subOrdersUserControlList.SetIncludeVisibility(includeHeaderVisible.ToLowerInvariant() != "no");

            SubOrdersDataUIHolder.Children.Add(_subOrdersUserControlList);
        }

        //
        //--- Clean up and remove objects
        //
        private void DeleteAllocationsListControl()
        {
            if (_allocationsUserControlList == null)
            {
                //--- No Class to delete!
                return;
            }

            // The control is shut down before it is removed from its holder, and the field is
            // cleared so a later Create call builds a fresh one.
            _allocationsUserControlList.Shutdown();

            AllocationsUIHolder.Children.Remove(_allocationsUserControlList);

            _allocationsUserControlList = null;
        }

        private void DeleteMasterOrdersDataListControl()
        {
            if (_masterOrdersUserControlList == null)
            {
                //--- No Class to delete!
                return;
            }

            _masterOrdersUserControlList.Shutdown();

            MasterOrdersDataUIHolder.Children.Remove(_masterOrdersUserControlList);

            _masterOrdersUserControlList = null;
        }

        private void DeleteSubOrdersDataListControl()
        {
            if (_subOrdersUserControlList == null)
            {
                //--- No Class to delete!
                return;
            }

            _subOrdersUserControlList.Shutdown();

            SubOrdersDataUIHolder.Children.Remove(_subOrdersUserControlList);

            _subOrdersUserControlList = null;
        }

        private void MainWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Runs the two data-manager requests off the UI thread; both only send messages, first
            // to the allocations and then to the master-orders data manager.
            var bw = new BackgroundWorker();

            bw.DoWork += (o, ea) =>
            {
                GetDataManager().GetAllocationDetails();
                GetDataManager().GetMasterOrders();
            };

            // This runs whether or not DoWork threw, so the indicator is always cleared. An error
            // in ea.Error is logged and shown.
            bw.RunWorkerCompleted += (o, ea) =>
            {
                Dispatcher.Invoke(( Action)(() => { mainBusyIndicator.IsBusy = false; }));
                WpfBaseUserControl.ReportWorkerError(ea.Error, "The allocations or master orders could not be loaded.");
            };
            // Set before starting the worker so the indicator is visible for the whole run; the
            // completed handler clears it.
            mainBusyIndicator.IsBusy = true;         
            bw.RunWorkerAsync();
        }

        #endregion
    }
}
