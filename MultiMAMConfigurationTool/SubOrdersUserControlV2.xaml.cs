/*
 * Shows the sub-orders of one master order in a data grid and forwards fetch requests to
 * SubOrdersDataManager. The manager's messages arrive in HandleDataManagerMessage, which can
 * replace the rows, set the header, clear the rows or start a fetch sent from a BackgroundWorker.
 * Initialize creates the data manager before Startup binds the grid and header. Toolbox images dim
 * when pressed and return to full opacity on leave. A configure-columns button opens its context
 * menu, and mouse-wheel events are passed up to the parent element.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Elviria_UIT.Controls;
using MultiMAMConfigurationTool.Models;
using MultiMAMConfigurationTool.Utils;
using Action = System.Action;
using ContextMenu = System.Windows.Controls.ContextMenu;
using Image = System.Windows.Controls.Image;

namespace MultiMAMConfigurationTool
{
    public sealed partial class SubOrdersUserControlV2 : WpfBaseUserControl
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
            get { return typeof(SubOrdersUserControlV2).ToString(); }
        }
        #endregion

        #region Constructor
        public SubOrdersUserControlV2()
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
                            if (orders.Count == 0)
                            {
                                // An empty list only sets the prompt text; the rows are not
                                // touched.
                                _headerContext.SubOrderText = "No SubAccount Orders";
                            }
                            else
                            {
                                // Each posted list holds every sub-order received so far for the
                                // master, so the rows are cleared and refilled rather than
                                // appended. After blocks of 50 and 30 arrive, the grid holds 80
                                // rows.
                                lock (_locker)
                                {
                                    if (_subOrders.Count > 0)
                                    {
                                        _subOrders.Clear();
                                    }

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

        public override void Startup()
        {
            dataGrid.ItemsSource = _subOrders;
            // Bindings in the control that have no source of their own inherit this DataContext,
            // so they resolve against the header context.
            DataContext = _headerContext;
            _headerContext.SubOrderText = "Please select an order from Master Orders tab";

            var view = CollectionViewSource.GetDefaultView(_subOrders);
            // Sorting the default view by Login keeps the rows ordered by that property, whatever
            // order the blocks arrive in.
            view.SortDescriptions.Add(new SortDescription("Login", ListSortDirection.Ascending));
        }

        /// <summary>
        /// The grid is cleared before the request goes out. DoWork only sends it, so the busy
        /// indicator turns off once sending finishes, before any response block arrives. A send
        /// that throws is logged and shown to the user.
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

        /// <summary>
        /// Only the rows are cleared; the prompt text is not changed.
        /// </summary>
        private void ClearSubOrders()
        {
            lock (_locker)
            {
                if (_subOrders.Count > 0)
                {
                    _subOrders.Clear();
                }
            }
        }

        public void SetIncludeVisibility(Boolean visible)
        {
            _headerContext.IncludedHeaderVisibility = visible;
        }

        // 4-16-15 Custom Event: Main ("Configure SubColumns") Fade In/Out and shows Context Menu Items
        private void Main_ConfigSubColumns_BtnImg_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // The sender is expected to be an ImageButton. Handled stays false, so the mouse-up
            // keeps routing to other handlers.
            var elem = sender as ImageButton;
            ShowContextMenu(elem);
            e.Handled = false;
        }

        /// <summary>
        /// Restores the image's full opacity before opening its context menu.
        /// </summary>
        private void Main_ConfigSubColumns_MouseUp(Image actionImage)
        {
            Main_Toolbox_ImageFadeIn(actionImage);
            ShowContextMenu(actionImage);
        }

        private void ShowContextMenu(FrameworkElement element)
        {
            // Elements without a context menu are ignored. PlacementTarget is set before IsOpen so
            // the menu opens relative to this element.
            if (element.ContextMenu != null)
            {
                // Set Placement = "Bottom" AND SET PlacementTarget = Current UI Element (in this case a Button) and it pops up under it:
                element.ContextMenu.PlacementTarget = element;
                element.ContextMenu.IsOpen = true;
            }
        }

        private void Main_Toolbox_BtnImg_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The pressed image dims to 0.75 opacity; Main_Toolbox_MouseLeave and
            // Main_ConfigSubColumns_MouseUp set it back to 1.0.
            Main_Toolbox_ImageFadeOut((Image)sender);
        }

        private void Main_Toolbox_ImageFadeIn(Image actionImage)
        {
            actionImage.Opacity = 1.0;
        }

        private void Main_Toolbox_ImageFadeOut(Image actionImage)
        {
            actionImage.Opacity = 0.75;
        }

        private void Main_Toolbox_BtnImg_MouseLeave(object sender, MouseEventArgs e)
        {
            Main_Toolbox_MouseLeave((Image)sender);
        }

        private void Main_Toolbox_MouseLeave(Image actionImage)
        {
            Main_Toolbox_ImageFadeIn(actionImage);
        }

        // 4-17-15 Bubble MouseWheel for DataGrids, ListBoxes, etc.
        private void PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            BubbleMouseWheel(sender, e);
        }

        private void BubbleMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Only an event not yet handled is forwarded. Marking it handled makes later handlers
            // on its original route skip it.
            if (!e.Handled)
            {
                e.Handled = true;
                // A new args object carries the same device, timestamp and delta. Its RoutedEvent
                // and Source make it bubble as a MouseWheel event from the sender, so enclosing
                // elements receive the wheel.
                var ev = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
                ev.RoutedEvent = UIElement.MouseWheelEvent;
                ev.Source = sender;
                // The sender must be a Control whose Parent is a UIElement, or the cast or the
                // RaiseEvent call throws.
                var parent = ((Control)sender).Parent as UIElement;
                parent.RaiseEvent(ev);
            }
        }
        #endregion
    }
}
