/*
 * Base class for the managers that ManagingDirector builds by reflection. The director sets
 * Director, then calls Initialize and then LoadSettings, and it delivers routed messages through
 * the two receive methods, keyed by ClassName.
 */
using DotNetLibraries.Logging;


namespace MultiMAMConfigurationTool.Utils
{
    public class Manager
    {
        public virtual string Assembly => "MultiMAMConfigurationTool.Utils";

        public virtual string ClassName => "MultiMAMConfigurationTool.Utils.Manager";

        public ManagingDirector Director { get; set; }

        public virtual string Name => "Manager";

        public virtual void Closedown()
        {
            Logger.LogInfo($"{ClassName} Closing Down");
            // Director must already be set, as CreateDynamicManager does; otherwise this line
            // throws.
            Director.RemoveManager(this);
        }

        public virtual void Initialize() { }

        public virtual void LoadSettings() { }

        public virtual void ProcessMessage(string data) { }

        public virtual void ReceiveMessageFromDataManager(string message, object data) { }
    }
}
