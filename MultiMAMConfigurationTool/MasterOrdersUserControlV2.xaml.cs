/*
 * Shows master orders in a grid with the same sorting and row click as MasterOrdersUserControl. It
 * adds a "ClearMasterOrders" message that empties the grid, and a Get Orders action that also
 * clears the manager's master orders before requesting. It also has image toolbar buttons that dim
 * while pressed, a column context menu, and mouse-wheel forwarding to the parent element. The
 * button and image request paths differ only in that the image path has no button to disable.
 */
#region

using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Elviria_UIT.Controls;
using log4net;
using MultiMAMConfigurationTool.Models;
using MultiMAMConfigurationTool.Utils;
using System.Collections.Generic;
using Microsoft.Windows.Controls;
using Binding = System.Windows.Data.Binding;

#endregion

namespace MultiMAMConfigurationTool
{
  /// <summary>
  /// Interaction logic for MasterOrdersUserControlV2.xaml
  /// </summary>
  public sealed partial class MasterOrdersUserControlV2
  {
    #region Private Fields

    private readonly OrdersDataCollection _masterOrders = new OrdersDataCollection();
    private static readonly object _locker = new object();

    #endregion

    #region Constructors and Destructors

    public MasterOrdersUserControlV2()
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
      // Returns the same name as MasterOrdersUserControl, not a separate name for this control.
      get { return "MultiMAMConfigurationTool.MasterOrdersUserControl"; }
    }

    #endregion

    #region Public Methods and Operators
    
    public MasterOrdersDataManager GetDataManager() { return DataManager as MasterOrdersDataManager; }

    /// <summary>
    /// Unlike MasterOrdersUserControl, value is checked only for the orders response, so
    /// "ClearMasterOrders" works with any value.
    /// </summary>
    public override void HandleDataManagerMessage(string type, object value)
    {
      if (type == null) throw new ArgumentNullException("type");
      switch (type)
      {
        case "MasterOrdersDataResponse":
          if (value == null) throw new ArgumentNullException("value");
          var list = value as List<OrdersData>;
          if (list == null) return;

          // Each post carries the whole list gathered so far, so the grid is emptied before
          // refilling. The posted list is the manager's copy, so no pool thread adds to it.
          lock (_locker)
          {
            if (_masterOrders.Count > 0) _masterOrders.Clear();
            foreach (var o in list.ToArray()) _masterOrders.Add(o);
          }

          break;
        // Posted by the manager when it handles "ClearCollection", which GetOrders and the button
        // request through ClearMasterOrders.
        case "ClearMasterOrders":
          ClearMasterOrders();
          break;
      }
    }

    #endregion

    private void ClearMasterOrders() { _masterOrders.Clear(); }
    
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
    /// The manager-side clear is sent before the request, so the manager's list and this grid are
    /// emptied ahead of the new reply's first block.
    /// </summary>
    private void OnClickBtnGetOrders(object sender, RoutedEventArgs e)
    {
      var btn = sender as Button; if (btn == null) return;

      var bw = new BackgroundWorker();
      bw.DoWork += (o, ea) =>
                   {
                       GetDataManager().ClearSubOrders();
                       GetDataManager().ClearMasterOrders();
                       GetDataManager().GetMasterOrders();
                   };
      bw.RunWorkerCompleted += (o, ea) => Dispatcher.Invoke(new Action(() =>
                                                                       {
                                                                           busyIndicator.IsBusy = false;
                                                                           btn.IsEnabled = true;
                                                                           ReportWorkerError(ea.Error, "The master orders could not be requested.");
                                                                       }));
      btn.IsEnabled = false;
      busyIndicator.IsBusy = true;
      bw.RunWorkerAsync();
    }

      /// <summary>
      /// Rows of a virtualized grid may have no container yet. In that case the layout is updated
      /// and the item scrolled into view before asking again, and the result can still be null.
      /// Indexing grid.Items throws for an index outside the items.
      /// </summary>
      private DataGridRow GetRow(DataGrid grid, int index)
      {
          var row = (DataGridRow)grid.ItemContainerGenerator.ContainerFromIndex(index);
          if (row == null)
          {
              grid.UpdateLayout();
              grid.ScrollIntoView(grid.Items[index]);
              row = (DataGridRow)grid.ItemContainerGenerator.ContainerFromIndex(index);
          }
          return row;
      }
      
      /// <summary>
      /// Uses the same row lookup as MasterOrdersUserControl. A click outside any row returns, and
      /// order text that is not an integer makes int.Parse throw.
      /// </summary>
      private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
      {
          var original = ((DependencyObject)e.OriginalSource);
          while (original != null && !(original is DataGridRow))
              original = System.Windows.Media.VisualTreeHelper.GetParent(original);

          if (original == null) return;
          var row = (DataGridRow)(original as DataGridRow);
          var masterOrder = row.Item as OrdersData; if (masterOrder == null) return;

          GetDataManager().GetSubOrdersForMasterOrder(int.Parse(masterOrder.Order));
      }

    #endregion

    /// <summary>
    /// Image buttons dim to 0.75 opacity on press and return to full opacity on release, or when
    /// the pointer leaves while still pressed.
    /// </summary>
    private void Main_Toolbox_BtnImg_MouseDown(object sender, MouseButtonEventArgs e)
    {
      Main_Toolbox_ImageFadeOut((Image)sender);
    }

    private void Main_Toolbox_ImageFadeIn(Image actionImage)
    {
      actionImage.Opacity = 1.0;
    }

    private void Main_Toolbox_ImageFadeOut(Image actionImage)
    {
      actionImage.Opacity = .75;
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
    /// Release both restores opacity and starts the request. The cast throws if the sender is not
    /// an Image.
    /// </summary>
    private void Main_GetOrders_BtnImg_MouseUp(object sender, MouseButtonEventArgs e)
    {
      Main_GetOrders_MouseUp((Image)sender);
    }

    private void Main_GetOrders_MouseUp(Image actionImage)
    {
      Main_Toolbox_ImageFadeIn(actionImage);
      GetOrders();
    }

    /// <summary>
    /// Follows the same sequence as the button handler, but only the busy indicator marks the work
    /// in progress, so the image can be clicked again while a request is running.
    /// </summary>
    private void GetOrders()
    {
      var bw = new BackgroundWorker();
      bw.DoWork += (o, ea) =>
                   {
                       GetDataManager().ClearSubOrders();
                       GetDataManager().ClearMasterOrders();
                       GetDataManager().GetMasterOrders();
                   };
      bw.RunWorkerCompleted += (o, ea) => Dispatcher.Invoke(new Action(() =>
                                                                       {
                                                                           busyIndicator.IsBusy = false;
                                                                           ReportWorkerError(ea.Error, "The master orders could not be requested.");
                                                                       }));
      busyIndicator.IsBusy = true;
      bw.RunWorkerAsync();
    }

    /// <summary>
    /// Handled is left false, so the mouse-up keeps routing to other handlers after the menu opens.
    /// </summary>
    private void Main_ConfigMasterColumns_BtnImg_MouseUp(object sender, MouseButtonEventArgs e)
    {
      var imageButton = sender as ImageButton;
      ShowContextMenu(imageButton);
      e.Handled = false;
    }

    private void Main_ConfigMasterColumns_MouseUp(Image actionImage)
    {
      Main_Toolbox_ImageFadeIn(actionImage);
      ShowContextMenu(actionImage);
    }

    /// <summary>
    /// Setting the placement target opens the menu next to the element it belongs to. An element
    /// without a context menu is left alone.
    /// </summary>
    private void ShowContextMenu(FrameworkElement element)
    {
      if (element.ContextMenu != null)
      {
        element.ContextMenu.PlacementTarget = element;
        element.ContextMenu.IsOpen = true;
      }   
    }

    private void PreviewMouseWheel(object sender, MouseWheelEventArgs e)
    {
      BubbleMouseWheel(sender, e);
    }

    /// <summary>
    /// Marks the original event handled and raises a fresh MouseWheelEvent on the sender's logical
    /// parent, with the same device, timestamp and delta, so the enclosing element receives the
    /// wheel instead. The Handled check skips events that another handler already consumed.
    /// </summary>
    private void BubbleMouseWheel(object sender, MouseWheelEventArgs e)
    {
      if (e.Handled == false)
      {
        e.Handled = true;
        var eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
        eventArg.RoutedEvent = MouseWheelEvent;
        eventArg.Source = sender;
        var parent = ((Control)sender).Parent;
        (parent as UIElement).RaiseEvent(eventArg);
      }
    }
  }
}
