using log4net;
using MultiMAMConfigurationTool.Utils;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace MultiMAMConfigurationTool
{
    /// <summary>
    /// Base for controls that each own a data manager created through the director; messages from
    /// the manager are marshalled onto this control's UI thread.
    /// </summary>
    public class WpfBaseUserControl : UserControl, IDataManager
    {
        #region Member Variables
        private ManagingDirector director;
        private static readonly ILog log = LogManager.GetLogger(typeof(WpfBaseUserControl));

        private delegate void DelegateOnDataManagerMessage(String type, Object data);
        #endregion

        #region Properties
        public WpfBaseManager DataManager { get; set; }

        public virtual String DataManagerClassName
        {
            get { return "WpfBaseManager"; }
        }

        public virtual String Name { get; set; }
        #endregion

        #region Constructor
        public WpfBaseUserControl()
        {
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Returns null when the factory returns null, and in that case the new control is never
        /// initialized.
        /// </summary>
        public WpfBaseUserControl CreateControl(String assembly, String className, String name)
        {
            if (assembly == null) throw new ArgumentNullException("assembly");
            if (className == null) throw new ArgumentNullException("className");

            var customControl = (WpfBaseUserControl) ObjectFactory.CreateInstance(assembly, className);
            if (customControl != null)
            {
                if(name != null)
                {
                    customControl.Name = name;
                }
                // The child receives this control's director, so Initialize must already have run
                // on this control; otherwise the child's Initialize throws on the null director.
                customControl.Initialize(director);
            }

            return customControl;
        }

        // This method creates an instance of a data manager class that is tied to this control.
        public virtual WpfBaseManager CreateDataManager()
        {
            // create the data manager control that is directly linked to this UC but owned by the director.
            // All data managers need to be owned by the director in order to send data to the server.
            return director.CreateDynamicManager("Multiple Allocation Manager", DataManagerClassName) as WpfBaseManager;
        }

        // This function will be called when data manager recieves message from the server
        // that this user control is interested in handling. 
        // The derived user control class must implement this function
        public virtual void HandleDataManagerMessage(String type, Object value)
        {
        }

        // When the user control is created via the CreateControl method, 
        // this function is called to setup the control
        public virtual void Initialize(ManagingDirector md)
        {
            if (md == null) throw new ArgumentNullException("md");

            SetManagingDirector(md);
            // WindowOwner ties the manager back to this control so its PostMessageToUI calls can
            // reach OnDataManagerMessage.
            DataManager = CreateDataManager();
            if (DataManager != null)
            {
                DataManager.WindowOwner = this;
            }
        }

        // This is the event handler BaseManager invokes to notify this user control something happened
        public void OnDataManagerMessage(String type, Object value)
        {
            if (type == null) throw new ArgumentNullException("type");
            if (value == null) throw new ArgumentNullException("value");

            // Messages can come from thread-pool threads, so they are re-posted asynchronously to
            // the dispatcher; BeginInvoke does not block the caller, and message order follows the
            // order of the posts.
            if (!Dispatcher.CheckAccess())
            {
                // Dispatch to the UI thread
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new DelegateOnDataManagerMessage(OnDataManagerMessage), type, value);
                return;
            }

            HandleDataManagerMessage(type, value);
        }

        // This sets the director that is being used by the this user control
        public void SetManagingDirector(ManagingDirector md)
        {
            if (md == null) throw new ArgumentNullException("md");

            director = md;
        }

        // This function shuts down the user control, destroying its datamanager in the process
        public virtual void Shutdown()
        {
            // A control that was never initialized, or was already shut down, does nothing here,
            // so calling Shutdown twice is harmless.
            if (director == null || DataManager == null) return;

            ManagingDirector.DestroyManager(DataManager);
            // BaseManagers are created by the ManagingDirector, they should not be deleted by the instance
            DataManager = null;
        }

        // This function begins the user controls execution
        public virtual void Startup()
        {
        }

        // Logs the error a background worker ended with and tells the user what failed; no error, nothing happens
        public static void ReportWorkerError(Exception error, String whatFailed)
        {
            if (error == null) return;

            log.Error(whatFailed, error);
            MessageBox.Show("An error occured: " + whatFailed + " The error has been logged.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
        #endregion
    }
}
