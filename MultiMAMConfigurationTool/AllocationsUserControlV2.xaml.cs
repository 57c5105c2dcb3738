/*
 * Hosts a WPF grid of allocation rows loaded and saved through an allocations data manager.
 * Refresh and apply actions run that manager on a BackgroundWorker and show a busy indicator,
 * while replies come back through HandleDataManagerMessage, which refills the shared collection
 * and switches which factor column is shown. Initialize must run before Startup so the data
 * manager exists, and Startup binds the grid, wires DataContext down to columns once per process,
 * and sorts by Login. Row handlers keep lot factors within 1 to 1000 and risk multipliers near 1
 * to 50. Style and template selectors for alternating rows and connection states follow the
 * control.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using MultiMAMConfigurationTool.Models;
using MultiMAMConfigurationTool.Utils;
using ComboBox = System.Windows.Controls.ComboBox;

namespace MultiMAMConfigurationTool
{
    /// <summary>
    /// Interaction logic for AllocationsUserControlV2.xaml
    /// </summary>
    public sealed partial class AllocationsUserControlV2 : WpfBaseUserControl
    {
        #region member data

        /// <summary>
        /// Static, so every instance of this control serialises collection refills on the same
        /// lock.
        /// </summary>
        private static readonly object _locker = new object();
        /// <summary>
        /// Combo box index recorded on mouse-up, compared in ComboBoxItem_PreviewMouseLeftButtonUp
        /// to decide which moves are refused.
        /// </summary>
        private int currentExclusion;
        /// <summary>
        /// Bound as the grid's ItemsSource in Startup and refilled in place, so the binding and its
        /// sort stay attached.
        /// </summary>
        private readonly AllocationDataCollection _allocationDataCollection = new AllocationDataCollection();
        private readonly DataHeaderContext _dataHeaderContext = new DataHeaderContext();
        private ViewmodelAllocationColumns vm = new ViewmodelAllocationColumns();

        #endregion

        #region cctor

        public AllocationsUserControlV2()
        {
            InitializeComponent();

            // This inner grid keeps the column-visibility view model as its own DataContext even
            // after Startup sets the control's DataContext to the header context.
            AllocUserCtrl_Grid.DataContext = this.vm;
        }

        #endregion

        #region Overrides

        public override string DataManagerClassName => "MultiMAMConfigurationTool.AllocationsDataManager";
        public override string Name => "MultiMAMConfigurationTool.AllocationsUserControlV2";

        public AllocationsDataManager GetDataManager() => DataManager as AllocationsDataManager;

        public override void HandleDataManagerMessage(string type, object value)
        {
            if (type == null)
                throw new ArgumentNullException(nameof(type));
            if (value == null)
                throw new ArgumentNullException(nameof(value));

            // Message types other than the two below are ignored.
            switch (type)
            {
                case "AllocationsDataResponse":
                    // A value that is not a list of AllocationData is ignored and the current rows
                    // stay. The list is copied with ToArray before enumeration.
                    if (value is System.Collections.Generic.List<AllocationData> dataList)
                    {
                        lock (_locker)
                        {
                            //remove the previous clients
                            if (_allocationDataCollection.Count > 0)
                                _allocationDataCollection.Clear();

                            //add the clients
                            foreach (var data in dataList.ToArray())
                            {
                                _allocationDataCollection.Add(data);
                            }
                        }
                    }
                    break;
                case "AllocationRuleUpdate":
                    if (!(value is string algoType))
                        return;
                    // The type is upper-cased with the invariant culture, so "lot" and "Lot" both
                    // show the lot factor column; any other type hides it.
                    vm.VisibilityColumnLotFactorAuto = algoType.ToUpper(CultureInfo.InvariantCulture) == "LOT";
                    // Equity, balance and their cash variants show the risk multiplier column; for
                    // "LOT" or an unknown type both auto columns end up hidden.
                    vm.VisibilityColumnRiskMultiplierAuto = algoType.ToUpper(CultureInfo.InvariantCulture) == "EQUITY"
                                                            || algoType.ToUpper(CultureInfo.InvariantCulture) == "BALANCE" ||
                                                            algoType.ToUpper(CultureInfo.InvariantCulture) == "CASH_EQUITY" ||
                                                            algoType.ToUpper(CultureInfo.InvariantCulture) == "CASH_BALANCE";
                    break;
            }
        }

        public override void Initialize(ManagingDirector md)
        {
            if (md == null)
                throw new ArgumentNullException(nameof(md));
            // The base call creates the data manager, so Startup, which reaches it through
            // GetDataManager, must come after it.
            base.Initialize(md);
            //now that the DM has been created time to set up the user stuff
            Startup();
        }

        public override void Startup()
        {
            SetupDataContextForDataGrid();
            base.DataContext = _dataHeaderContext;

            // The grid's DataContext is the control itself, and the overridden metadata pushes it
            // onto each column through OnDataContextChanged.
            this.dataGrid.ItemsSource = this._allocationDataCollection;
            this.dataGrid.DataContext = this;
            var dataView = CollectionViewSource.GetDefaultView(_allocationDataCollection);
            // Sorting on the default view orders the rows by Login ascending without reordering
            // the collection itself.
            dataView.SortDescriptions.Add(new SortDescription("Login", ListSortDirection.Ascending));
        }

        /// <summary>
        /// Runs whenever a DataGrid's DataContext changes and copies the new value onto each of its
        /// columns, which lets column bindings reach it. Objects that are not DataGrids are
        /// skipped.
        /// </summary>
        private static void OnDataContextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is DataGrid grid))
                return;

            foreach (DataGridColumn column in grid.Columns)
            {
                column.SetValue(DataContextProperty, e.NewValue);
            }
        }

        /// <summary>
        /// Static, so the once-only registration covers all instances of this control.
        /// </summary>
        private static bool _dataGridSetupDone;

        private static void SetupDataContextForDataGrid()
        {
            // AddOwner and OverrideMetadata throw if the same type is set up more than once, so
            // only the first Startup does it.
            if (_dataGridSetupDone)
                return;
            _dataGridSetupDone = true;
            //"DataGridColumn doesn't inherit the DataContext"—so register the column as a "DataContext" owner to enable DataContext propagation.
            DataContextProperty.AddOwner(typeof(DataGridColumn));
            // With Inherits set, a DataGrid receives the DataContext from its parent, and the
            // callback then forwards it to the columns.
            DataContextProperty.OverrideMetadata(typeof(DataGrid), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits, new PropertyChangedCallback(OnDataContextChanged)));
        }

        #endregion

        #region Refresh Button Handler

        private void OnClickRefreshBtn(object sender, RoutedEventArgs e)
        {
            if (sender == null)
                throw new ArgumentNullException(nameof(sender));
            if (e == null)
                throw new ArgumentNullException(nameof(e));
            // A sender that is not a Button is ignored, since the handler must re-enable that
            // button when the work ends.
            if (!(sender is Button btn))
                return;

            var bw = new BackgroundWorker();

            // The data fetch runs off the UI thread; its reply arrives later through
            // HandleDataManagerMessage rather than as the worker's result.
            bw.DoWork += (o, ea) =>
            {
                GetDataManager().GetAllocationDetails();
            };

            // The busy indicator and button are reset before the error is reported, so the control
            // is usable again even when the fetch failed.
            bw.RunWorkerCompleted += (o, ea) =>
            {
                Dispatcher.Invoke(() =>
                {
                    mainBusyIndicator.IsBusy = false;
                    btn.IsEnabled = true;
                });
                ReportWorkerError(ea.Error, "The allocations could not be loaded.");
            };

            // The button is disabled before the worker starts, which keeps a second refresh from
            // starting while one is running.
            btn.IsEnabled = false;
            mainBusyIndicator.IsBusy = true;
            bw.RunWorkerAsync();

        }

        #endregion

        #region ApplySetting Button Handler

        private void OnClickApplySettingBtn(object sender, RoutedEventArgs e)
        {
            if (sender == null)
                throw new ArgumentNullException(nameof(sender));
            if (e == null)
                throw new ArgumentNullException(nameof(e));
            var bw = new BackgroundWorker();
            // Settings are written first and then read back, so the grid shows the state after the
            // update. If the update throws, the reload does not run.
            bw.DoWork += (o, ea) =>
            {
                GetDataManager().UpdateAllocationDetails();
                GetDataManager().GetAllocationDetails();
            };

            bw.RunWorkerCompleted += (o, ea) =>
            {
                Dispatcher.Invoke(() =>
                {
                    mainBusyIndicator.IsBusy = false;
                });
                ReportWorkerError(ea.Error, "The changes could not be applied.");
            };
            mainBusyIndicator.IsBusy = true;
            bw.RunWorkerAsync();
        }

        #endregion

        #region MultiAccControl methods

        /// <summary>
        /// Changes a flag on the header context, which Startup makes this control's DataContext.
        /// </summary>
        public void SetIncludeVisibility(bool visible)
        {
            _dataHeaderContext.IncludedHeaderVisibility = visible;
        }

        private void Main_Toolbox_BtnImg_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Dims the pressed image to 0.75 opacity; it returns to 1 on mouse up or when the
            // pointer leaves.
            Main_Toolbox_ImageFadeOut((Image)sender);
        }

        private void Main_Toolbox_ImageFadeIn(Image actionImage)
        {
            actionImage.Opacity = 1;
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

        /// <summary>
        /// Same fetch as the refresh button, but with no button to disable.
        /// </summary>
        private void Refresh()
        {
            var bw = new BackgroundWorker();

            try
            {
                // Only attaching the handler is inside this try; the fetch itself runs later on
                // the worker thread.
                bw.DoWork += (o, ea) =>
                {
                    GetDataManager().GetAllocationDetails();
                };
            }
            catch (Exception)
            {
                MessageBox.Show("An error occured during the refresh and the MAM needs to close. The error has been logged. Please log out.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            bw.RunWorkerCompleted += (o, ea) =>
            {
                Dispatcher.Invoke(() =>
                {
                    mainBusyIndicator.IsBusy = false;
                });
                // A failure inside the worker lands here, not in the catch above.
                ReportWorkerError(ea.Error, "The allocations could not be refreshed.");
            };
            mainBusyIndicator.IsBusy = true;
            bw.RunWorkerAsync();
        }

        private void Main_Refresh_BtnImg_MouseUp(object sender, MouseButtonEventArgs e)
        {
            Main_Refresh_MouseUp((Image)sender);
        }

        private void Main_Refresh_MouseUp(Image actionImage)
        {
            Main_Toolbox_ImageFadeIn(actionImage);
            Refresh();
        }

        /// <summary>
        /// Unlike OnClickApplySettingBtn, this path shows no busy indicator, and failures reach
        /// only ReportWorkerError.
        /// </summary>
        private void ApplySetting()
        {
            var bw = new BackgroundWorker();
            bw.DoWork += (o, ea) =>
            {
                GetDataManager().UpdateAllocationDetails();
                GetDataManager().GetAllocationDetails();
            };
            bw.RunWorkerCompleted += (o, ea) => ReportWorkerError(ea.Error, "The changes could not be applied.");
            bw.RunWorkerAsync();
        }

        private void Main_ApplyChanges_BtnImg_MouseUp(object sender, MouseButtonEventArgs e)
        {
            Main_ApplyChanges_MouseUp((Image)sender);
        }

        private void Main_ApplyChanges_MouseUp(Image actionImage)
        {
            Main_Toolbox_ImageFadeIn(actionImage);
            ApplySetting();
        }

        #region Column Configuration handlers

        private void Main_ConfigAllocationsColumns_BtnImg_MouseUp(object sender, MouseButtonEventArgs e)
        {
            var ctrl = sender as Elviria_UIT.Controls.ImageButton;
            ShowContextMenu(ctrl);
            // Leaving the event unhandled lets it keep routing to other handlers after the menu
            // opens.
            e.Handled = false;
        }

        private void Main_ConfigAllocationsColumns_MouseUp(Image actionImage)
        {
            Main_Toolbox_ImageFadeIn(actionImage);
            ShowContextMenu(actionImage);
        }

        private void ShowContextMenu(FrameworkElement element)
        {
            // Elements without a context menu are ignored.
            if (element.ContextMenu == null)
                return;
            // Setting PlacementTarget before IsOpen makes the menu appear at the clicked element
            // rather than at a default position.
            element.ContextMenu.PlacementTarget = element;
            element.ContextMenu.IsOpen = true;
        }

        #endregion

        #endregion

        private void PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            BubbleMouseWheel(sender, e);
        }

        /// <summary>
        /// Marks the wheel event handled and raises a fresh MouseWheelEvent on the sender's parent,
        /// so an outer scrolling container scrolls instead of the inner control. The sender must be
        /// a Control; without a UIElement parent the event is swallowed.
        /// </summary>
        private void BubbleMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // An event that is already handled is left alone, which also stops the re-raised copy
            // from being bubbled twice by the same handler.
            if (e.Handled) return;
            e.Handled = true;
            var e2 = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta)
            {
                RoutedEvent = MouseWheelEvent,
                Source = sender
            };

            if (!(((Control)sender).Parent is UIElement parent)) return;
            parent.RaiseEvent(e2);
        }

        private void ExclusionStateCmBx_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var comboBox = (ComboBox)sender;
            currentExclusion = comboBox.SelectedIndex;
        }

        private void ComboBoxItem_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var comboBoxItem = (ComboBoxItem)sender;
            var val = 0;
            // The item's Tag holds its index; Convert.ToInt32 gives 0 for a null Tag and throws on
            // a non-numeric string.
            val = Convert.ToInt32(comboBoxItem.Tag);

            // From index 0 no move is refused; both this branch and falling through leave the
            // click unhandled so the item is selected.
            if (currentExclusion == 0)
            {
                if (val == 0)
                {
                    e.Handled = false;
                    return;
                }
            }
            else if (currentExclusion == 1)
            {
                // Moving directly between Full and Allocation is refused: the click is handled, so
                // the item is not selected.
                if (val == 2)
                {
                    e.Handled = true;
                    MessageBox.Show("You can only move from Full to Included.", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
            }
            else if (currentExclusion == 2)
            {
                // From index 2, a click on the item tagged 1 is refused the same way.
                if (val == 1)
                {
                    e.Handled = true;
                    MessageBox.Show("You can only move from Allocation to Included.", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
            }
        }

        /// <summary>
        /// Steps the selected row's risk multiplier up by 0.1 while it is below 50, and wraps to 1
        /// once it reaches 50. For example 49.95 becomes 50.05, and the next click sets it to 1.
        /// </summary>
        private void IncrementStepper_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var autoTrades = dataGrid.SelectedItem as AllocationData;
            var value = autoTrades.RiskMultiplierFactor;
            if (value < 50)
            {
                value += 0.1;
            }
            else
            {
                value = 1;
            }
            autoTrades.RiskMultiplierFactor = value;
        }

        /// <summary>
        /// Steps down by 0.1 while above 1 and wraps to 50 at 1 or below, mirroring the increment
        /// stepper. For example 1.05 becomes 0.95, and the next click gives 50.
        /// </summary>
        private void DecrementStepper_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var autoTrades = dataGrid.SelectedItem as AllocationData;
            var value = autoTrades.RiskMultiplierFactor;
            if (value > 1)
            {
                value -= 0.1;
            }
            else
            {
                value = 50;
            }
            autoTrades.RiskMultiplierFactor = value;
        }

        #region Copied over from MultiAllocUserControl        

        #region Public Properties

        /// <summary>
        /// Registered with a null default; bindings in markup can read or set the selected row
        /// through it.
        /// </summary>
        public static readonly DependencyProperty SelectedRowProperty = DependencyProperty.Register("SelectedRow", typeof(object), typeof(AllocationsUserControlV2));

        public object SelectedRow
        {
            get => GetValue(SelectedRowProperty);
            set => SetValue(SelectedRowProperty, value);
        }

        #endregion

        /// <summary>
        /// Adds 1 to the selected row's lot factor until it reaches 1000, then further clicks have
        /// no effect; there is no wrap.
        /// </summary>
        private void IncrementLotStepper_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var autoTrades = dataGrid.SelectedItem as AllocationData;
            if (autoTrades.LotFactor < 1000)
            {
                autoTrades.LotFactor = autoTrades.LotFactor + 1;
            }
        }

        /// <summary>
        /// Removes 1 while the lot factor is above 1, so it stops at 1.
        /// </summary>
        private void DecrementLotStepper_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var autoTrades = dataGrid.SelectedItem as AllocationData;
            if (autoTrades.LotFactor > 1)
            {
                autoTrades.LotFactor = autoTrades.LotFactor - 1;
            }
        }

        /// <summary>
        /// Runs after each edit of the lot factor text box and clamps values above 1000 back to
        /// 1000.
        /// </summary>
        private void LotFactor_TextChanged(object sender, TextChangedEventArgs e)
        {	
            var autoTrades = dataGrid.SelectedItem as AllocationData;

            if (autoTrades == null)
                return;
            if (autoTrades.LotFactor > 1000)
            {
                autoTrades.LotFactor = 1000;
            }

            var tmp = sender as TextBox;

            // Dots are removed from the text, so "12.5" becomes "125" and the lot factor stays
            // whole.
            tmp.Text = tmp.Text.Replace(".", "");

            // Clearing the box resets the lot factor to 1 rather than leaving it empty.
            if (tmp.Text.Equals(""))
            {
                autoTrades.LotFactor = 1;
            }
        }

        /// <summary>
        /// Clamps the selected row's risk multiplier to 50 on each edit and resets it to 1 when the
        /// box is cleared.
        /// </summary>
        private void RiskMultiFactor_TextChanged(object sender, TextChangedEventArgs e)
        {
            var autoTrades = dataGrid.SelectedItem as AllocationData;

            if (autoTrades == null)
                return;
            if (autoTrades.RiskMultiplierFactor > 50)
            {
                autoTrades.RiskMultiplierFactor = 50;
            }

            var tmp = sender as TextBox;

            tmp.Text.Replace(".", "");

            if (tmp.Text.Equals(""))
            {
                autoTrades.RiskMultiplierFactor = 1;
            }
        }

        #endregion
    }

    #region Resource Stuff

    public class AlternatingRowStyleSelector : StyleSelector
    {
        public Style AlternateStyle { get; set; }
        public Style DefaultStyle { get; set; }

        /// <summary>
        /// Returns true when no owning ItemsControl is found, when the item is not among its items,
        /// or when the item's index is odd. With rows at index 0, 1 and 2, only index 1 gets true.
        /// </summary>
        public static bool UseLightStyle(object item, DependencyObject container)
        {
            if (item == null)
                throw new ArgumentNullException(nameof(item));
            if (container == null)
                throw new ArgumentNullException(nameof(container));
            var itemsControl = ItemsControl.ItemsControlFromItemContainer(container);
            return itemsControl == null
                   || !itemsControl.Items.Contains(item)
                   || (itemsControl.Items.IndexOf(item) % 2) == 1;
        }

        public override Style SelectStyle(object item, DependencyObject container)
        {
            if (item == null)
                throw new ArgumentNullException(nameof(item));
            if (container == null)
                throw new ArgumentNullException(nameof(container));
            // Even-indexed rows get DefaultStyle and odd-indexed rows get AlternateStyle; for
            // example row 3 gets AlternateStyle.
            return !UseLightStyle(item, container) ? DefaultStyle : AlternateStyle;
        }
    }

    /// <summary>
    /// Being a Freezable, an instance placed in resources can hold a bound Data value that elements
    /// outside the visual tree, such as grid columns, can bind to.
    /// </summary>
    public class BindingProxy : Freezable
    {
        protected override Freezable CreateInstanceCore()
        {
            // Freezable requires this factory so the framework can create new instances when
            // cloning.
            return new BindingProxy();
        }

        public static readonly DependencyProperty DataProperty = DependencyProperty.Register("Data", typeof(object), typeof(BindingProxy), new UIPropertyMetadata(null));

        public object Data
        {
            get => GetValue(DataProperty);
            set => SetValue(DataProperty, value);
        }
    }

    public class ConnectionTemplateSelector : DataTemplateSelector
    {
        public DataTemplate BadTemplate { get; set; }
        public DataTemplate GoodTemplate { get; set; }
        public DataTemplate ProgressTemplate { get; set; }
        public DataTemplate DefaultTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item == null)
                throw new ArgumentNullException(nameof(item));
            if (container == null)
                throw new ArgumentNullException(nameof(container));
            // Items that are not Connection objects get the default template.
            if (!(item is Connection connection))
                return DefaultTemplate;
            // Matches the state string exactly and case-sensitively; a state such as "failed" in
            // lower case falls to the default template.
            switch (connection.ConnectionState)
            {
                case "":
                case "Not started":
                    return DefaultTemplate;
                case "Not connected":
                    return ProgressTemplate;
                case "Logged on":
                    return GoodTemplate;
                case "Failed":
                case "Invalid User/Password":
                case "Timed out":
                    return BadTemplate;
                default:
                    return DefaultTemplate;
            }
        }
    }

    #endregion
}
