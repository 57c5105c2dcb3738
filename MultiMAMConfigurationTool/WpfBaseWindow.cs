using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;

using MultiMAMConfigurationTool.Utils;

namespace MultiMAMConfigurationTool
{
    /**
     * Class: WpfBaseWindow
     * 
     * Inherits:
     * Window
     */
    public class WpfBaseWindow : Window, IDataManager
    {
        private const string StrName = "WpfBaseWindow";

        private ManagingDirector director;


        #region Properties

        /**
         * Property: DataManager
         * 
         * Returns or sets the data manager.
         *
         * Returns:
         * Manager - The data manager.
         */
        public WpfBaseManager DataManager { get; set; }

        /**
         * Property: DataManagerClassName
         * 
         * Returns the Data Manager class full name.
         *
         * Returns:
         * string - The full name of the WpfBaseManager class.
         */
        public virtual string DataManagerClassName
        {
            get { return "WpfBaseManager"; }
        }

        /**
         * Property: Name
         * 
         * Returns or sets the name.
         *
         * Returns:
         * string - The name of the object.
         */
        public virtual string Name
        {
            get { return StrName; }
        }

        #endregion Properties


        #region Methods

        /// <summary>
        /// Releases the data manager first. With restart set, the window stays open without a
        /// manager until Initialize creates a new one.
        /// </summary>
        public virtual void CloseUI(bool restart = false)
        {
            Shutdown();

            if (!restart)
            {
                Close();
            }
        }

        /// <summary>
        /// Returns null when the factory result is not a WpfBaseUserControl. A name is applied only
        /// when given, and only a created control is initialized with this window's director.
        /// </summary>
        public WpfBaseUserControl CreateControl(string assembly, string className, string name)
        {
            if (assembly == null)
            {
                throw new ArgumentNullException("assembly");
            }

            if (className == null)
            {
                throw new ArgumentNullException("className");
            }

            WpfBaseUserControl wpfControl = ObjectFactory.CreateInstance(assembly, className) as WpfBaseUserControl;

            if (wpfControl != null)
            {
                if (name != null)
                {
                    wpfControl.Name = name;
                }

                // Uses the director set by SetManagingDirector. Before Initialize it is still
                // null.
                wpfControl.Initialize(director);
            }

            return wpfControl;
        }

        public WpfBaseManager CreateDataManager()
        {
            // Resolves the manager by the class name that subclasses return from
            // DataManagerClassName. A result that is not a WpfBaseManager becomes null.
            return director.CreateDynamicManager("Multiple Allocation Manager", DataManagerClassName) as WpfBaseManager;
        }

        /// <summary>
        /// Always runs on the UI thread, because OnDataManagerMessage marshals to the dispatcher
        /// before calling it.
        /// </summary>
        public virtual void HandleDataManagerMessage(string type, object data)
        {
        }

        /**
         * Method: Initialize
         * 
         * Initializes the object.
         * 
         * Parameters:
         * (ManagingDirector) md - The managing director.
         */
        public virtual void Initialize(ManagingDirector md)
        {
            if (md == null)
            {
                throw new ArgumentNullException("md");
            }

            // The director must be set before CreateDataManager, which dereferences it.
            SetManagingDirector(md);

            DataManager = CreateDataManager();

            if (DataManager != null)
            {
                // Lets the manager route messages back to this window. This is skipped when
                // creation failed.
                DataManager.WindowOwner = this;
            }
        }

        private delegate void DelegateOnDataManagerMessage(string type, object data);

        /**
         * Method: onDataManagerMessage
         * 
         * Handles messages sent from the Data Manager.
         * 
         * Parameters:
         * (string) type - The type of message sent.
         * (object) data - The data contained within the message.
         */
        public void OnDataManagerMessage(string type, object data)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            if (data == null)
            {
                throw new ArgumentNullException("data");
            }


            // Messages can arrive from a non-UI thread. They are re-posted asynchronously to the
            // dispatcher, and this method runs again there.
            if (!Dispatcher.CheckAccess())
            {
                // The third argument fills the first delegate parameter and the object array
                // supplies the remaining one, so the call runs as OnDataManagerMessage(type,
                // data).
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                                       new DelegateOnDataManagerMessage(OnDataManagerMessage),
                                       type,
                                       new object[] { data });
                return;
            }

            HandleDataManagerMessage(type, data);
        }

        /**
         * Method: SetManagingDirector
         * 
         * Sets the managing director.
         * 
         * Parameters:
         * (ManagingDirector) md - The managing director.
         */
        public void SetManagingDirector(ManagingDirector md)
        {
            if (md == null)
            {
                throw new ArgumentNullException(paramName: "md");
            }

            director = md;
        }

        /**
         * Method: getManagingDirector
         * 
         * Returns the managing director.
         * 
         * Returns:
         * ManagingDirector - The managing director.
         */
        public ManagingDirector GetManagingDirector()
        {
            return director;
        }

        /**
         * Method: Shutdown
         * 
         * Shuts the object down.
         */
        public virtual void Shutdown()
        {
            // Nothing is destroyed without both a director and a manager. Calling this twice is
            // therefore harmless, because DataManager is cleared below.
            if (director == null || DataManager == null)
            {
                return;
            }

            ManagingDirector.DestroyManager(DataManager);

            // Cleared so that a second Shutdown call, such as the one from CloseUI, returns early.
            DataManager = null;
        }

        public virtual void Startup()
        {
        }

        public virtual void WindowOnClosing()
        {
        }

        /**
         * Method: getSetting
         * 
         * Gets the specified setting's value. 
         * 
         * Parameters:
         * (string) setting - The name of the setting we wish to get.
         * (string) defaultValue - The default value if the setting was not found.
         *
         * Returns:
         * string - The value of the setting.
         */
        protected string GetSetting(string setting, string defaultValue)
        {
            if (setting == null)
            {
                throw new ArgumentNullException("setting");
            }

            if (defaultValue == null)
            {
                throw new ArgumentNullException("defaultValue");
            }
            // Requires both the director and DataManager to be set. Otherwise this dereferences
            // null.
            return director.GetSetting(DataManager.ClassName, setting, defaultValue);
        }

        /**
         * Method: OnClosing
         * 
         * Called when the window closes.
         */
        protected override void OnClosing(CancelEventArgs e)
        {
            // The subclass hook runs before the base class raises Closing, so it can still set
            // e.Cancel.
            WindowOnClosing();

            base.OnClosing(e);
        }

        /**
         * Method: saveSetting
         * 
         * Saves the value of a setting to the configuration. If the setting
         * already exists, it is updated with the new value.
         *
         * Parameters:
         * (string) fullClassName - The class the setting belongs to.
         * (string)       setting - The name of the setting.
         * (string)         value - The value of the setting.
         */
        protected bool SaveSetting(string fullClassName, string setting, string value)
        {
            if (setting == null)
            {
                throw new ArgumentNullException("setting");
            }

            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            // Tries to update an existing setting first and adds it only when the write fails. It
            // returns false with no director.
            return ((director != null) && (director.WriteSetting(fullClassName, setting, value) || director.AddNewSetting(fullClassName, setting, value, true)));
        }
        
        #endregion Methods
    }
}
