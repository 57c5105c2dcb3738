/*
 * Shows the master orders in a sortable grid. The Get Orders button uses a background worker to
 * ask the data manager to clear sub orders and request master orders. The rows arrive later as
 * "MasterOrdersDataResponse" messages, each replacing the grid contents with the full list
 * gathered so far. Clicking a row asks the manager for that order's sub orders.
 */
#region

using System.ComponentModel;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MultiMAMConfigurationTool.Models;
using MultiMAMConfigurationTool.Utils;
using System.Collections.Generic;

#endregion

namespace MultiMAMConfigurationTool
{
  /// <summary>
  ///   Interaction logic for MasterOrdersUserControl.xaml
  /// </summary>
  public sealed partial class MasterOrdersUserControl
  {
    #region Private Fields

    /// <summary>
    /// Bound as the grid's ItemsSource in Startup and refilled on each response.
    /// </summary>
    private readonly OrdersDataCollection _masterOrders = new OrdersDataCollection();
    private static readonly object _locker = new object();

    #endregion

    #region Constructors and Destructors

    public MasterOrdersUserControl()
    {
      InitializeComponent();
    }

    #endregion

    #region Public Properties

    public override string DataManagerClassName
    {
      get { return "MultiMAMConfigurationTool.MasterOrdersDataManager"; }
    }

    public override string Name
    {
      get { return "MultiMAMConfigurationTool.MasterOrdersUserControl"; }
    }

    #endregion

    #region Public Methods and Operators
    
    public MasterOrdersDataManager GetDataManager() { return DataManager as MasterOrdersDataManager; }

    /// <summary>
    /// Both arguments must be non-null for any message type. Only "MasterOrdersDataResponse" is
    /// acted on, and a value that is not a List&lt;OrdersData&gt; is ignored.
    /// </summary>
    public override void HandleDataManagerMessage(string type, object value)
    {
      if (type == null) throw new ArgumentNullException("type");
      if (value == null) throw new ArgumentNullException("value");
      switch (type)
      {
        case "MasterOrdersDataResponse":
          var list = value as List<OrdersData>;
          if (list == null) return;

          lock (_locker)
          {
            if (_masterOrders.Count > 0) _masterOrders.Clear();
            // The posted list is the manager's copy, so no pool thread adds to it while it is read.
            foreach (var o in list.ToArray()) _masterOrders.Add(o);
          }

          // The empty-state text shows only when the posted list holds no orders.
          NoOrdersText.Visibility = list.Count > 0 ? Visibility.Collapsed : Visibility.Visible;
          break;
      }
    }

    #endregion

    public override void Initialize(ManagingDirector md)
    {
      if (md == null) throw new ArgumentNullException("md");
      base.Initialize(md);
      Startup();
    }

    public override void Startup()
    {
      dataGrid.ItemsSource = _masterOrders;
      var view = (System.Windows.Data.ListCollectionView)System.Windows.Data.CollectionViewSource.GetDefaultView(_masterOrders);
      // Order is text holding a number, so a shorter number sorts first: "9" before "10".
      view.CustomSort = Comparer<OrdersData>.Create((a, b) => a.Order.Length != b.Order.Length
          ? a.Order.Length.CompareTo(b.Order.Length) : string.CompareOrdinal(a.Order, b.Order));
    }

    #region Methods

    /// <summary>
    /// The button stays disabled and the busy indicator stays shown until the worker completes.
    /// Completion only means the request was sent, because the orders arrive later through
    /// HandleDataManagerMessage. Any exception from DoWork is passed to ReportWorkerError on the UI
    /// thread.
    /// </summary>
    private void OnClickBtnGetOrders(object sender, RoutedEventArgs e)
    {
      var btn = sender as Button; if (btn == null) return;

      var bw = new BackgroundWorker();
      bw.DoWork += (o, ea) =>
                   {
                       GetDataManager().ClearSubOrders();
                       GetDataManager().GetMasterOrders();
                   };
      bw.RunWorkerCompleted += (o, ea) => Dispatcher.Invoke(new Action(() =>
                                                                       {
                                                                           busyIndicator.IsBusy = false;
                                                                           btn.IsEnabled = true;
                                                                           ReportWorkerError(ea.Error, "The master orders could not be requested.");
                                                                       }));
      // Disabling before the worker starts keeps a second click from sending an overlapping
      // request.
      btn.IsEnabled = false;
      busyIndicator.IsBusy = true;
      bw.RunWorkerAsync();
    }

    /// <summary>
    /// Walks up the visual tree from the clicked element to its DataGridRow. A click outside any
    /// row, such as on a column header, reaches null and does nothing.
    /// </summary>
    private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
      var original = ((DependencyObject)e.OriginalSource);
      while (original != null && !(original is DataGridRow))
        original = System.Windows.Media.VisualTreeHelper.GetParent(original);

      if (original == null) return;
      var row = (DataGridRow)(original as DataGridRow);
      var masterOrder = row.Item as OrdersData; if (masterOrder == null) return;

      // int.Parse throws if the order text is not an integer.
      GetDataManager().GetSubOrdersForMasterOrder(int.Parse(masterOrder.Order));
    }

    #endregion
  }
}
