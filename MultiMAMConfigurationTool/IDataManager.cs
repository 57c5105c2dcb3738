namespace MultiMAMConfigurationTool
{
    // provides interface for data management tasks to be integrated as plugins to user control and main app
    public interface IDataManager
    {
        string DataManagerClassName { get; }

        /// <summary>
        /// Receives the managing director that the data manager will work with.
        /// </summary>
        void SetManagingDirector(Utils.ManagingDirector md);
        // create instance of WpfBaseManager derived data manager
        WpfBaseManager CreateDataManager();
        // called after serializable configuration manager data read into data manager
        void Initialize(Utils.ManagingDirector md);

        // called before WpfBaseManager derived class to save managed data 
        void Shutdown();
        // called after WpfBaseManager derived class has finished saving data managed
        void Startup();
    }
}
