/*
 * Shows the sub-orders of one master order in a data grid and forwards fetch requests to
 * SubOrdersDataManager. The manager's messages arrive in HandleDataManagerMessage, which can
 * replace the grid rows, set the header, clear the rows or start a fetch. A fetch clears the grid
 * and sends the request from a BackgroundWorker. Initialize must run first, because it creates the
 * data manager and then binds the grid and header in Startup.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using log4net; 
using MultiMAMConfigurationTool.Models;
using MultiMAMConfigurationTool.Utils;
using Action = System.Action;

namespace MultiMAMConfigurationTool
{
    public sealed partial class SubOrdersUserControl : WpfBaseUserControl
    {
        #region Member Variables
        /// <summary>
        /// Static, so every instance of this control shares one lock around its row collection.
        /// </summary>
        private static readonly object _locker = new object();

        private readonly DataHeaderContext _headerContext = new DataHeaderContext();
        private readonly OrdersDataCollection _subOrders = new OrdersDataCollection();
        #endregion

        #region Properties
        public override String DataManagerClassName
        {
            get { return "MultiMAMConfigurationTool.SubOrdersDataManager"; }
        }

        public override String Name
        {
            get { return typeof(SubOrdersUserControl).ToString(); }
        }
        #endregion

        #region Constructor
        public SubOrdersUserControl()
        {
            InitializeComponent();
        }
        #endregion

        #region Public Methods

        public SubOrdersDataManager GetDataManager()
        {
            return DataManager as SubOrdersDataManager;
        }

        /// <summary>
        /// The value must be non-null for every type, and SetOrderHeader and GetSubOrders unbox it
        /// to int. A ShowSubOrders value that is not a List&lt;OrdersData&gt; is ignored.
        /// </summary>
        public override void HandleDataManagerMessage(String type, Object value)
        {
            if (type == null) throw new ArgumentNullException("type");
            if (value == null) throw new ArgumentNullException("value");

            switch (type)
            {
                case "ShowSubOrders":
                {
                    var orders = value as List<OrdersData>;
                    if (orders != null)
                    {
                        // An empty list only shows the prompt and changes its text.
                        if (orders.Count == 0)
                        {
                            if (SelectOrdersText.Visibility == Visibility.Collapsed)
                            {
                                SelectOrdersText.Visibility = Visibility.Visible;
                            }
                            _headerContext.SubOrderText = "No SubAccount Orders";
                        }
                        else
                        {
                            // Each posted list holds every sub-order received so far for the
                            // master, so the rows are cleared and refilled rather than appended.
                            // After two blocks of 50, the grid holds 100 rows.
                            SelectOrdersText.Visibility = Visibility.Collapsed;
                            lock (_locker)
                            {
                                if (_subOrders.Count > 0)
                                {
                                    _subOrders.Clear();
                                }

                                // The posted list is the data manager's copy, so its background
                                // parse does not append to it while it is enumerated.
                                foreach (var sub in orders.ToArray())
                                {
                                    _subOrders.Add(sub);
                                }
                            }
                        }
                    }
                    break;
                }
                case "ClearSubOrders":
                    ClearSubOrders();
                    break;
                case "SetOrderHeader":
                    var masterLogin = (int) value;
                    _headerContext.SubOrderHeader = String.Format(CultureInfo.InvariantCulture, "SubOrders for Master Order #{0}", masterLogin);
                    break;
                case "GetSubOrders":
                    var masterOrder = (int) value;
                    GetSubOrders(masterOrder);
                    break;
                default:
                    break;
            }
        }

        public override void Initialize(ManagingDirector md)
        {
            if (md == null) throw new ArgumentNullException("md");

            base.Initialize(md);
            Startup();
        }

        /// <summary>
        /// Sorting the default view by Login keeps the rows ordered by that property, whatever
        /// order the blocks arrive in.
        /// </summary>
        public override void Startup()
        {
            dataGrid.ItemsSource = _subOrders;
            subHeader.DataContext = _headerContext;
            SelectOrdersText.DataContext = _headerContext;
            _headerContext.SubOrderText = "Please select an order from Master Orders tab";

            var view = CollectionViewSource.GetDefaultView(_subOrders);
            view.SortDescriptions.Add(new SortDescription("Login", ListSortDirection.Ascending));
        }

        /// <summary>
        /// DoWork only sends the request, so the busy indicator turns off once sending finishes,
        /// before any response block arrives. A send that throws is logged and shown to the user.
        /// </summary>
        private void GetSubOrders(int masterOrder)
        {
            ClearSubOrders();

            var bgWorker = new BackgroundWorker();
            bgWorker.DoWork += (o, ea) =>
            {
                var mOrder = (int) ea.Argument;
                GetDataManager().SendSuborderRequest(mOrder);
            };
            bgWorker.RunWorkerCompleted += (o, ea) =>
            {
                Dispatcher.Invoke(new Action(() => { busyIndicator.IsBusy = false; }));
                ReportWorkerError(ea.Error, "The sub-orders could not be requested.");
            };

            busyIndicator.IsBusy = true;
            bgWorker.RunWorkerAsync(masterOrder);
        }

        private void ClearSubOrders()
        {
            lock (_locker)
            {
                if (_subOrders.Count > 0)
                {
                    _subOrders.Clear();
                }
            }
            // The select prompt is shown again whenever the rows are cleared.
            SelectOrdersText.Visibility = Visibility.Visible;
        }

        public void SetIncludeVisibility(Boolean visible)
        {
            _headerContext.IncludedHeaderVisibility = visible;
        }
        #endregion
    }
}
