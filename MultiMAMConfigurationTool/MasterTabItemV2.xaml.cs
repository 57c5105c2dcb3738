/*
 * A WPF tab that stacks three panes (allocations, master orders and sub orders) in one grid. It
 * builds each pane's control by class name through an object factory, initializes it with the
 * shared ManagingDirector and places it in its holder. Toolbar images dim while pressed and
 * restore on release or leave. Each release handler then calls one of the expand or reset methods,
 * all of which route through SetRowHeights. Both the allocations and sub orders panes show their
 * include header unless the "GUI" setting turns it off.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MultiMAMConfigurationTool
{
    public sealed partial class MasterTabItemV2 : TabItem
    {
        private AllocationsUserControlV2 _allocationsUserControlList;
        private MasterOrdersUserControlV2 _masterOrdersUserControlList;
        private SubOrdersUserControlV2 _subOrdersUserControlList;
        /// <summary>
        /// Kept from the constructor so that CreateControl can pass it to every control's
        /// Initialize.
        /// </summary>
        private Utils.ManagingDirector director;

        public WpfBaseManager DataManager { get; set; }

        public AllocationsUserControlV2 AllocationsUserControlList
        {
            get { return _allocationsUserControlList; }
        }

        public MasterTabItemV2(Utils.ManagingDirector md)
        {
            InitializeComponent();
            // Must be set before the Create calls below, because CreateControl reads this field,
            // not the parameter.
            director = md;
            CreateAllocationsListControl(md);
            CreateMasterOrdersDataListControl();
            CreateSubOrdersDataListControl(md);
        }

        /// <summary>
        /// Pressing dims the image to 0.75 opacity. MouseLeave or any MouseUp handler below
        /// restores it to 1.0. The cast means these handlers only work on Image senders; any other
        /// sender throws InvalidCastException.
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

        /// <summary>
        /// The sub splitter's up button shows only the sub orders pane, while its down button and
        /// the main splitter's up button both show only the master orders pane.
        /// </summary>
        private void Main_ExpandSubSplitterUp_BtnImg_MouseUp(object sender, MouseButtonEventArgs e)
        {
            Main_ExpandSubSplitterUp_MouseUp((Image)sender);
        }

        private void Main_ExpandSubSplitterUp_MouseUp(Image actionImage)
        {
            Main_Toolbox_ImageFadeIn(actionImage);
            ExpandSubOrders();
        }

        // show only the sub orders pane
        private void ExpandSubOrders()
        {
            SetRowHeights(new GridLength(0), new GridLength(0), new GridLength(1, GridUnitType.Star));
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

        // show only the master orders pane
        private void ExpandMasterOrders()
        {
            SetRowHeights(new GridLength(0), new GridLength(1, GridUnitType.Star), new GridLength(0));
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

        // show only the allocations pane
        private void ExpandAllocations()
        {
            SetRowHeights(new GridLength(1, GridUnitType.Star), new GridLength(0), new GridLength(0));
        }

        // share the space evenly between all three panes
        private void ResetMasterAllocations()
        {
            SetRowHeights(new GridLength(1, GridUnitType.Star), new GridLength(1, GridUnitType.Star), new GridLength(1, GridUnitType.Star));
        }

        /// <summary>
        /// Only grid rows 0, 2 and 4 are changed, and the rows in between keep their heights. A
        /// zero height hides a pane, and star rows share what is left. For example, (1*, 0, 0)
        /// gives allocations all the space, while (1*, 1*, 1*) splits it into equal thirds.
        /// </summary>
        private void SetRowHeights(GridLength allocations, GridLength masterOrders, GridLength subOrders)
        {
            OrdersAndAllocationGrid.RowDefinitions[0].Height = allocations;
            OrdersAndAllocationGrid.RowDefinitions[2].Height = masterOrders;
            OrdersAndAllocationGrid.RowDefinitions[4].Height = subOrders;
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

        private bool IsIncludeHeaderVisible(Utils.ManagingDirector md)
        {
            // The header is shown by default ("yes" is the fallback passed in). The check ignores
            // case, so only "no" or "NO" hides it; any other value, such as "false", leaves it
            // visible.
            string setting = md.GetSetting("GUI", "IncludeHeaderVisible", "yes");
            return setting.ToLowerInvariant() != "no";
        }

        private void CreateAllocationsListControl(Utils.ManagingDirector md)
        {
            // Returns early when the control already exists, so repeat calls keep the existing
            // control.
            if (_allocationsUserControlList != null)
                return;

            // The "as" cast gives null when the factory result is not this type. In that case
            // nothing is added to the holder, and AllocationsUserControlList returns null.
            _allocationsUserControlList = CreateControl("Multiple Allocation Manager", "MultiMAMConfigurationTool.AllocationsUserControlV2", null) as AllocationsUserControlV2;
            if (_allocationsUserControlList == null)
                return;

            _allocationsUserControlList.SetIncludeVisibility(IsIncludeHeaderVisible(md));
            AllocationsUIHolder.Children.Add(_allocationsUserControlList);
        }

        private void CreateMasterOrdersDataListControl()
        {
            if (_masterOrdersUserControlList != null)
                return;

            // Unlike the other two panes, master orders gets no include-header visibility setting.
            _masterOrdersUserControlList = CreateControl("Multiple Allocation Manager", "MultiMAMConfigurationTool.MasterOrdersUserControlV2", null) as MasterOrdersUserControlV2;
            if (_masterOrdersUserControlList == null)
                return;

            MasterOrdersDataUIHolder.Children.Add(_masterOrdersUserControlList);
        }

        private void CreateSubOrdersDataListControl(Utils.ManagingDirector md)
        {
            if (_subOrdersUserControlList != null)
                return;

            _subOrdersUserControlList = CreateControl("Multiple Allocation Manager", "MultiMAMConfigurationTool.SubOrdersUserControlV2", null) as SubOrdersUserControlV2;
            if (_subOrdersUserControlList == null)
                return;

            _subOrdersUserControlList.SetIncludeVisibility(IsIncludeHeaderVisible(md));
            SubOrdersDataUIHolder.Children.Add(_subOrdersUserControlList);
        }

        /// <summary>
        /// Throws ArgumentNullException for a null assembly or className. A null name leaves the
        /// control's Name as it is. Initialize runs only when the factory returned something. The
        /// direct cast throws InvalidCastException if the result is not a WpfBaseUserControl.
        /// </summary>
        public WpfBaseUserControl CreateControl(string assembly, string className, string name)
        {
            if (assembly == null)
                throw new ArgumentNullException("assembly");
            if (className == null)
                throw new ArgumentNullException("className");

            var control = (WpfBaseUserControl)Utils.ObjectFactory.CreateInstance(assembly, className);
            if (control != null)
            {
                if (name != null)
                {
                    control.Name = name;
                }
                control.Initialize(director);
            }
            return control;
        }
    }
}
