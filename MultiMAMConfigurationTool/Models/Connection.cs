/*
 * Pairs a connection name with a free-text state, and defines the state strings used for it.
 */
namespace MultiMAMConfigurationTool.Models
{
    public class Connection
    {
        public const string ConnectionBlank = "";
        public const string ConnectionFailed = "Failed";
        public const string ConnectionInvalidServer = "Invalid Server";
        public const string ConnectionInvalidUserName = "Invalid User/Password";
        public const string ConnectionLoggedOn = "Logged on";
        public const string ConnectionNotConnected = "Not connected";
        public const string ConnectionNotStarted = "Not started";
        public const string ConnectionTimedOut = "Timed out";

        /// <summary>
        /// These auto-properties raise no change events; ConnectionsDictionary raises them when it
        /// changes these values.
        /// </summary>
        public string ConnectionName { get; set; }
        public string ConnectionState { get; set; }
    }
}
