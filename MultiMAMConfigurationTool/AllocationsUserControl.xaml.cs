/*
 * Shows allocation rows in a WPF DataGrid and loads or applies them through an
 * AllocationsDataManager on background workers. Initialize runs the base setup and then Startup,
 * which makes DataGrid columns pick up the header context as their DataContext, binds the grid to
 * one long-lived collection and sorts it by Login. HandleDataManagerMessage later refills that
 * collection from an "AllocationsDataResponse" list and sets header flags, including from
 * "AllocationRuleUpdate" strings. The refresh and apply buttons disable themselves, show the busy
 * indicator, call the data manager off the UI thread and restore both when the worker completes.
 */
using MultiMAMConfigurationTool.Models;
using MultiMAMConfigurationTool.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.ComponentModel;


namespace MultiMAMConfigurationTool 
{
    public sealed partial class AllocationsUserControl : WpfBaseUserControl
    {
        /// <summary>
        /// Bound once as the grid's ItemsSource and refilled in place, never replaced, so the
        /// binding and the sorted default view stay attached to the same object.
        /// </summary>
        private readonly AllocationDataCollection _allocationDataCollection = new AllocationDataCollection();
        /// <summary>
        /// Becomes the control's DataContext; its visibility flags are set from incoming messages
        /// and from SetIncludeVisibility.
        /// </summary>
        private readonly DataHeaderContext _dataHeaderContext = new DataHeaderContext();
        /// <summary>
        /// Static, so one lock object is shared by every instance of this control; only the refill
        /// in HandleDataManagerMessage takes it.
        /// </summary>
        private static readonly object _locker = new object();

        #region Construction

        public AllocationsUserControl()
        {
            InitializeComponent();
        }

        #endregion Construction

        #region Properties
        public override string DataManagerClassName
        {
            get { return "MultiMAMConfigurationTool.AllocationsDataManager"; }
        }

        public override string Name
        {
            get { return "MultiMAMConfigurationTool.AllocationsUserControl"; }
        }
        #endregion Properties

        #region Methods

        /// <summary>
        /// Returns null when DataManager is missing or of another type; the workers call this
        /// inside DoWork, so the resulting exception arrives in RunWorkerCompleted as ea.Error.
        /// </summary>
        public AllocationsDataManager GetDataManager()
        {
            return DataManager as AllocationsDataManager;
        }

        /// <summary>
        /// Both arguments must be non-null; an unknown type, or a value of the wrong runtime type,
        /// is ignored without error.
        /// </summary>
        public override void HandleDataManagerMessage(string type, object value)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            switch (type)
            {
                case  "AllocationsDataResponse":
                    {
                        var allocData = value as List<AllocationData>;
                        if (allocData == null)
                        {
                            return;
                        }
                        lock (_locker)
                        {
                            // Old rows are dropped first, so the grid shows only the latest
                            // response and not an accumulation of responses.
                            if (_allocationDataCollection.Count > 0)
                                _allocationDataCollection.Clear();

                            // ToArray takes a copy of the incoming list, so the loop does not
                            // iterate the sender's list directly.
                            foreach (var st in allocData.ToArray())
                            {
                                _allocationDataCollection.Add(st);
                            }

                            // True when at least one row has RiskFactorVisibility set: three rows
                            // with one flagged give a count of 1, so the header shows; an empty
                            // response gives 0 and hides it.
                            _dataHeaderContext.RiskFactorHeaderVisibility = _allocationDataCollection.Count(d => d.RiskFactorVisibility) != 0;
                        }
                    }
                    break;
                case "AllocationRuleUpdate":
                    {
                        var accMode = value as string;
                        if (accMode == null)
                        {
                            return;
                        }
                        // Upper-cased with the invariant culture, so "lot", "Lot" and "LOT" all
                        // show the lot factor header, and any other mode hides it.
                        _dataHeaderContext.LotFactorHeaderVisibility = accMode.ToUpper(System.Globalization.CultureInfo.InvariantCulture) == "LOT";
                    }
                    break;
            }
        }

        public override void Initialize(MultiMAMConfigurationTool.Utils.ManagingDirector md)
        {
            if (md == null)
            {
                throw new ArgumentNullException("md");
            }

            base.Initialize(md);

            Startup();
        }

        public override void Startup()
        {
            //setup to inherit DataContext for nested DataGrid
            SetupDataContextForDataGrid();

            // The grid inherits this DataContext, and the metadata set up above then pushes it on
            // to each column through OnDataContextChanged.
            DataContext = _dataHeaderContext;

            this.dataGrid.ItemsSource = _allocationDataCollection;
            // The sort is applied to the default view of the collection, which is what the grid
            // shows, so rows added by later refills are also ordered by Login ascending.
            var view = CollectionViewSource.GetDefaultView(_allocationDataCollection);
            view.SortDescriptions.Add(new SortDescription("Login", ListSortDirection.Ascending));
        }

        /// <summary>
        /// DataGrid columns are not in the visual tree and do not inherit DataContext, so each
        /// column receives the grid's new value here; columns added after a change only get a value
        /// at the next change.
        /// </summary>
        private static void OnDataContextChanged(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            var dataGrid = d as DataGrid;
            if (dataGrid == null)
            {
                return;
            }

            foreach (System.Windows.Controls.DataGridColumn column in dataGrid.Columns)
            {
                column.SetValue(DataContextProperty, e.NewValue);
            }
        }

        /// <summary>
        /// Static, so the process-wide metadata change is made once even when several of these
        /// controls start up.
        /// </summary>
        private static bool _dataGridSetupDone;

        /// <summary>
        /// Changes DataContext metadata for every DataGrid in the process. AddOwner and
        /// OverrideMetadata throw if the same type is set up more than once, so only the first
        /// Startup does it.
        /// </summary>
        private static void SetupDataContextForDataGrid()
        {
            if (_dataGridSetupDone)
                return;
            _dataGridSetupDone = true;
            FrameworkElement.DataContextProperty.AddOwner(typeof(DataGridColumn));
            FrameworkElement.DataContextProperty.OverrideMetadata(
                typeof(DataGrid),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits, OnDataContextChanged));
        }

        private void OnClickRefreshBtn(object sender, System.Windows.RoutedEventArgs e)
        {
            if (sender == null)
            {
                throw new ArgumentNullException("sender");
            }

            if (e == null)
            {
                throw new ArgumentNullException("e");
            }

            var btn = sender as Button;
            if (btn == null)
            {
                return;
            }

            var backgroundWorker = new BackgroundWorker();
            // DoWork runs on a thread-pool thread, so the data manager call does not block the UI.
            backgroundWorker.DoWork += (o, ea) => GetDataManager().GetAllocationDetails();
            backgroundWorker.RunWorkerCompleted += delegate(object o, RunWorkerCompletedEventArgs ea)
            {
                // Control state is changed inside a Dispatcher call so that it is touched on the
                // UI thread.
                Dispatcher.Invoke(new Action(() =>
                {
                    mainBusyIndicator.IsBusy = false;
                    btn.IsEnabled = true;
                }));
                // ea.Error holds any exception thrown in DoWork and is null on success; the busy
                // state is cleared before the error is handed on.
                ReportWorkerError(ea.Error, "The allocations could not be loaded.");
            };
            // The button is disabled and the busy indicator shown before the worker starts, so no
            // other work can be started from this button until completion re-enables it.
            btn.IsEnabled = false;
            mainBusyIndicator.IsBusy = true;
            backgroundWorker.RunWorkerAsync();
        }

        private void OnClickApplySettingBtn(object sender, System.Windows.RoutedEventArgs e)
        {
            if (sender == null)
            {
                throw new ArgumentNullException("sender");
            }

            if (e == null)
            {
                throw new ArgumentNullException("e");
            }

            var btn = sender as Button;
            if (btn == null)
            {
                return;
            }

            var backgroundWorker = new BackgroundWorker();
            backgroundWorker.DoWork += (o, ea) =>
            {
                // The update runs first and the reload second, in the same worker, so the grid is
                // refreshed with the details that exist after the changes were applied.
                GetDataManager().UpdateAllocationDetails();
                GetDataManager().GetAllocationDetails();
            };
            backgroundWorker.RunWorkerCompleted += (o, ea) =>
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    mainBusyIndicator.IsBusy = false;
                    btn.IsEnabled = true;
                }));
                ReportWorkerError(ea.Error, "The changes could not be applied.");
            };
            // Disabled before the worker starts, so a second click cannot start another update.
            btn.IsEnabled = false;
            mainBusyIndicator.IsBusy = true;
            backgroundWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Only sets the header-context flag; the columns bound to it update through that context.
        /// </summary>
        public void SetIncludeVisibility(bool visible)
        {
            _dataHeaderContext.IncludedHeaderVisibility = visible;
        }
        #endregion Methods
    }
}
