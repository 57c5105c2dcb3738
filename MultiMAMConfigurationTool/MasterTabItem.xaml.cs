/*
 * Builds the master/allocation tab and runs its toolbox. The constructor loads the markup, calls
 * the base Initialize with the ManagingDirector, and then creates three list controls through
 * CreateControl, placing each in its holder panel. Each toolbox image dims on mouse down and is
 * restored on mouse up or mouse leave, and the mouse-up handlers then run an action. These actions
 * resize rows 0, 2 and 4 of MasterAllocationGrid, open a context menu, or start data work. Data
 * work runs on a BackgroundWorker: the busy indicator is set before the worker starts and cleared
 * when it completes, and any error goes to ReportWorkerError.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.ComponentModel;
using System.Windows.Controls;
using MultiMAMConfigurationTool.Utils;

namespace MultiMAMConfigurationTool
{ 
    public sealed partial class MasterTabItem
    {
        #region Data members
        /// <summary>
        /// Each field holds a created list control, or null when it was never created, when
        /// creation failed, or after its Delete method ran. The Create methods return early when
        /// the field is non-null, so a control is never added to its holder twice.
        /// </summary>
        AllocationsUserControlV2 _allocationsUserControlList;
        MasterOrdersUserControlV2 _masterOrdersUserControlList;
        SubOrdersUserControlV2 _subOrdersUserControlList;
        #endregion
         
        #region Construction
        /// <summary>
        /// InitializeComponent must run first because it assigns the named elements from the
        /// markup, such as the holder panels and MasterAllocationGrid. The Create methods then add
        /// to those holders and read settings through md.
        /// </summary>
        public MasterTabItem(Utils.ManagingDirector md)
        {
            InitializeComponent(); 

            // Initialize UI from base.
            Initialize(md);

            #region MasterAllocation Tab
            CreateAllocationsListControl(md);
            CreateMasterOrdersDataListControl();
            CreateSubOrdersDataListControl(md);
            #endregion
        }
        #endregion
         
        #region MasterAllocation TAB
        /// <summary>
        /// Dimming to 0.75 lasts until the same image gets a mouse-up or a mouse-leave, and both
        /// restore it to 1.0. If the button is released outside the image, the leave event still
        /// restores it.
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

        private void Main_ExpandSubSplitterUp_BtnImg_MouseUp(object sender, MouseButtonEventArgs e)
        {
            Main_ExpandSubSplitterUp_MouseUp((Image)sender);
        }

        private void Main_ExpandSubSplitterUp_MouseUp(Image actionImage)
        {
            Main_Toolbox_ImageFadeIn(actionImage);
            ExpandSubOrders();
        }

        /// <summary>
        /// Rows 0 and 2 collapse to zero pixels and row 4 takes one star, so row 4 gets all
        /// remaining height. For example, with 600 px free, row 4 gets 600 px. Rows 1 and 3 keep
        /// whatever heights they already have.
        /// </summary>
        void ExpandSubOrders()
        {
            MasterAllocationGrid.RowDefinitions[0].Height = new GridLength(0, GridUnitType.Pixel);
            MasterAllocationGrid.RowDefinitions[2].Height = new GridLength(0, GridUnitType.Pixel);
            MasterAllocationGrid.RowDefinitions[4].Height = new GridLength(1, GridUnitType.Star);
        }

        private void Main_ExpandSubSplitterDown_BtnImg_MouseUp(object sender, MouseButtonEventArgs e)
        {
            Main_ExpandSubSplitterDown_MouseUp((Image)sender);
        }

        private void Main_ExpandSubSplitterDown_MouseUp(Image actionImage)
        {
            Main_Toolbox_ImageFadeIn(actionImage);
            ExpandMasterOrders();
        }

        /// <summary>
        /// Both Main_ExpandSubSplitterDown and Main_ExpandSplitterUp lead here: row 2 gets all
        /// remaining height, and rows 0 and 4 collapse to zero.
        /// </summary>
        void ExpandMasterOrders()
        {
            MasterAllocationGrid.RowDefinitions[0].Height = new GridLength(0, GridUnitType.Pixel);
            MasterAllocationGrid.RowDefinitions[2].Height = new GridLength(1, GridUnitType.Star);
            MasterAllocationGrid.RowDefinitions[4].Height = new GridLength(0, GridUnitType.Pixel);
        }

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
        /// Each call creates a new worker. DoWork runs off the UI thread and clears the sub orders
        /// before requesting the master orders, in that order. If ClearSubOrders throws,
        /// GetMasterOrders is skipped and the exception reaches RunWorkerCompleted as ea.Error.
        /// </summary>
        void GetOrders()
        {
            var m_worker = new BackgroundWorker();

            m_worker.DoWork += delegate(object o, DoWorkEventArgs ea)
            { 
                var dataManager = GetDataManager();
                dataManager.ClearSubOrders();
                dataManager.GetMasterOrders(); 
            };

            m_worker.RunWorkerCompleted += delegate(object o, RunWorkerCompletedEventArgs ea)
            {
                // Raised on the thread that called RunWorkerAsync, here the UI thread, so the
                // indicator is cleared whether DoWork finished or threw; an exception in DoWork
                // lands in ea.Error and is logged and shown.
                Dispatcher.Invoke(new Action(() => { mainBusyIndicator.IsBusy = false; }));                  
                ReportWorkerError(ea.Error, "The master orders could not be requested.");
            };

            // The indicator is raised on the UI thread before the worker starts, so it is already
            // showing while DoWork runs.
            mainBusyIndicator.IsBusy = true;
            m_worker.RunWorkerAsync();
        }

        /// <summary>
        /// The as-cast yields null when DataManager is not a MainWindowDataManager. Callers
        /// dereference the result directly, so inside a worker that null surfaces as an exception
        /// in ea.Error.
        /// </summary>
        public MainWindowDataManager GetDataManager()
        {
            return DataManager as MainWindowDataManager;
        }

        private void Main_ConfigMasterColumns_BtnImg_MouseUp(object sender, MouseButtonEventArgs e)
        {
            Main_ConfigMasterColumns_MouseUp((Image)sender);
        }

        private void Main_ConfigMasterColumns_MouseUp(Image actionImage)
        {
            Main_Toolbox_ImageFadeIn(actionImage);
            ShowContextMenu(actionImage);
        }

        /// <summary>
        /// Elements without a ContextMenu are ignored silently. Setting PlacementTarget before
        /// IsOpen makes the menu open positioned against the clicked image rather than elsewhere.
        /// </summary>
        void ShowContextMenu(FrameworkElement element)
        {
            if (element.ContextMenu == null)
            {
                return;
            }

            element.ContextMenu.PlacementTarget = element;
            element.ContextMenu.IsOpen = true;
        }

        private void Main_ExpandSplitterUp_BtnImg_MouseUp(object sender, MouseButtonEventArgs e)
        {
            Main_ExpandSplitterUp_MouseUp((Image)sender);
        }

        private void Main_ExpandSplitterUp_MouseUp(Image actionImage)
        {
            Main_Toolbox_ImageFadeIn(actionImage);
            ExpandMasterOrders();
        }

        private void Main_ExpandSplitterDown_BtnImg_MouseUp(object sender, MouseButtonEventArgs e)
        {
            Main_ExpandSplitterDown_MouseUp((Image)sender);
        }

        private void Main_ExpandSplitterDown_MouseUp(Image actionImage)
        {
            Main_Toolbox_ImageFadeIn(actionImage);
            ExpandAllocations();
        }

        /// <summary>
        /// Mirrors ExpandSubOrders for row 0, which receives all remaining height while rows 2 and
        /// 4 collapse to zero.
        /// </summary>
        void ExpandAllocations()
        {
            MasterAllocationGrid.RowDefinitions[0].Height = new GridLength(1, GridUnitType.Star);
            MasterAllocationGrid.RowDefinitions[2].Height = new GridLength(0, GridUnitType.Pixel);
            MasterAllocationGrid.RowDefinitions[4].Height = new GridLength(0, GridUnitType.Pixel);
        }

        /// <summary>
        /// Undoes any expand by giving rows 0, 2 and 4 one star each, so they share the free height
        /// equally. For example, 600 px free gives 200 px per row.
        /// </summary>
        void ResetMasterAllocations()
        {
            MasterAllocationGrid.RowDefinitions[0].Height = new GridLength(1, GridUnitType.Star);
            MasterAllocationGrid.RowDefinitions[2].Height = new GridLength(1, GridUnitType.Star);
            MasterAllocationGrid.RowDefinitions[4].Height = new GridLength(1, GridUnitType.Star);
        }

        private void Main_ExpandSplitterReset_BtnImg_MouseUp(object sender, MouseButtonEventArgs e)
        {
            Main_ExpandSplitterReset_MouseUp((Image)sender);
        }

        private void Main_ExpandSplitterReset_MouseUp(Image actionImage)
        {
            Main_Toolbox_ImageFadeIn(actionImage);
            ResetMasterAllocations();
        }

        /// <summary>
        /// Only allocation details are reloaded here, while master and sub orders are left as they
        /// are. Completion and errors follow the same busy-indicator pattern as GetOrders.
        /// </summary>
        void Refresh() 
        {
            var m_worker = new BackgroundWorker();

            m_worker.DoWork += delegate(object o, DoWorkEventArgs ea)
            {
                GetDataManager().GetAllocationDetails(); 
            };

            m_worker.RunWorkerCompleted += delegate(object o, RunWorkerCompletedEventArgs ea)
            {
                Dispatcher.Invoke(new Action(() => { mainBusyIndicator.IsBusy = false; }));
                ReportWorkerError(ea.Error, "The allocations could not be loaded.");
            };

            mainBusyIndicator.IsBusy = true;
            m_worker.RunWorkerAsync();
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
        /// The update and the reload run in sequence on one worker thread, so the reload sees the
        /// state after the update. If UpdateAllocationDetails throws, the reload is skipped and the
        /// error is reported as failing to apply changes.
        /// </summary>
        void ApplySetting()
        {            
            var m_worker = new BackgroundWorker();

            m_worker.DoWork += delegate(object o, DoWorkEventArgs ea)
            {
                GetDataManager().UpdateAllocationDetails();
                GetDataManager().GetAllocationDetails(); 
            };

            m_worker.RunWorkerCompleted += delegate(object o, RunWorkerCompletedEventArgs ea)
            {
                Dispatcher.Invoke(new Action(() => { mainBusyIndicator.IsBusy = false; }));
                ReportWorkerError(ea.Error, "The changes could not be applied.");
            };

            mainBusyIndicator.IsBusy = true;
            m_worker.RunWorkerAsync();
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

        private void Main_ConfigAllocationsColumns_BtnImg_MouseUp(object sender, MouseButtonEventArgs e)
        {
            Main_ConfigAllocationsColumns_MouseUp((Image)sender);
        }

        private void Main_ConfigAllocationsColumns_MouseUp(Image actionImage)
        {
            Main_Toolbox_ImageFadeIn(actionImage);
            ShowContextMenu(actionImage);
        }

        /// <summary>
        /// The early return makes repeated calls harmless. CreateControl's result is cast with as,
        /// so a null or differently typed result leaves the field null and adds nothing to
        /// AllocationsUIHolder.
        /// </summary>
        void CreateAllocationsListControl(Utils.ManagingDirector md)
        {
            if (_allocationsUserControlList != null)
            {
                return;
            }

            _allocationsUserControlList = CreateControl("Multiple Allocation Manager",
                "MultiMAMConfigurationTool.AllocationsUserControlV2", null) as AllocationsUserControlV2;

            if (_allocationsUserControlList == null)
            {
                return;
            }

            // The header stays visible unless the setting equals "no" ignoring case; the default
            // is "yes". For example, "No" hides it, while "false" or "yes" keeps it visible.
            var includeMvStr = md.GetSetting("GUI", "IncludeHeaderVisible", "yes");
            _allocationsUserControlList.SetIncludeVisibility(includeMvStr.ToLowerInvariant() != "no");
            AllocationsUIHolder.Children.Add(_allocationsUserControlList);
        }

        /// <summary>
        /// Unlike the other two controls, this one reads no settings, so it needs no
        /// ManagingDirector.
        /// </summary>
        void CreateMasterOrdersDataListControl()
        {
            if (_masterOrdersUserControlList != null)
            {
                return;
            }

            _masterOrdersUserControlList = CreateControl("Multiple Allocation Manager",
                "MultiMAMConfigurationTool.MasterOrdersUserControlV2", null) as MasterOrdersUserControlV2;

            if (_masterOrdersUserControlList == null)
            {
                return;
            }

            MasterOrdersDataUIHolder.Children.Add(_masterOrdersUserControlList);
        }

        /// <summary>
        /// Uses the same IncludeHeaderVisible rule as the allocations control, so a single setting
        /// governs both headers.
        /// </summary>
        void CreateSubOrdersDataListControl(Utils.ManagingDirector md)
        {
            if (_subOrdersUserControlList != null)
            {
                return;
            }

            _subOrdersUserControlList = CreateControl("Multiple Allocation Manager",
                "MultiMAMConfigurationTool.SubOrdersUserControlV2", null) as SubOrdersUserControlV2;

            if (_subOrdersUserControlList == null)
            {
                return;
            }

            var includeMvStr = md.GetSetting("GUI", "IncludeHeaderVisible", "yes");
            _subOrdersUserControlList.SetIncludeVisibility(includeMvStr.ToLowerInvariant() != "no");
            SubOrdersDataUIHolder.Children.Add(_subOrdersUserControlList);
        }

        /// <summary>
        /// Shutdown runs while the control is still in AllocationsUIHolder, then it is removed.
        /// Clearing the field afterwards lets CreateAllocationsListControl build a fresh instance.
        /// </summary>
        void DeleteAllocationsListControl()
        {
            if (_allocationsUserControlList == null)
            {
                return;
            }

            _allocationsUserControlList.Shutdown();
            AllocationsUIHolder.Children.Remove(_allocationsUserControlList);
            _allocationsUserControlList = null;
        }

        /// <summary>
        /// Follows the same Shutdown, remove and clear order as DeleteAllocationsListControl, which
        /// returns early when nothing was created.
        /// </summary>
        void DeleteMasterOrdersDataListControl()
        {
            if (_masterOrdersUserControlList == null)
            {
                return;
            }

            _masterOrdersUserControlList.Shutdown();
            MasterOrdersDataUIHolder.Children.Remove(_masterOrdersUserControlList);
            _masterOrdersUserControlList = null;
        }

        /// <summary>
        /// Follows the same Shutdown, remove and clear order. It returns immediately when the
        /// control was never created or was already deleted.
        /// </summary>
        void DeleteSubOrdersDataListControl()
        {
            if (_subOrdersUserControlList == null)
            {
                return;
            }

            _subOrdersUserControlList.Shutdown();
            SubOrdersDataUIHolder.Children.Remove(_subOrdersUserControlList);
            _subOrdersUserControlList = null;
        }
        #endregion

    }
}
