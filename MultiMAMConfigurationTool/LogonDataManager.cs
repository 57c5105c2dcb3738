/*
 * Builds and sends the master-login request for the Logon dialog and routes the replies back to
 * it. LogonToConnection points the Director at the address and sends a message made of header,
 * escaped user name and password, then trailer. ProcessMessage turns a master-login response into
 * a "LoginUpdate" for the UI, and ReceiveMessageFromDataManager forwards "LogonReject".
 */
using System.Globalization;
using System.Reflection;
using System.Text;
using log4net;

namespace MultiMAMConfigurationTool
{
    public sealed class LogonDataManager : WpfBaseManager
    {
        //----------------------------------------------------------------------------------------------
        // Static variables
        //----------------------------------------------------------------------------------------------
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        //----------------------------------------------------------------------------------------------
        // Properties - Alphabetical Order
        //----------------------------------------------------------------------------------------------
        public override string Assembly
        {
            get
            {
                return "MultiMAMConfigurationTool";
            }
        }

        public override string ClassName
        {
            get
            {
                return "MultiMAMConfigurationTool.LogonDataManager";
            }
        }

        public override string Name
        {
            get
            {
                return "LogonDataManager";
            }
        }

        //----------------------------------------------------------------------------------------------
        // Method Declarations - Alphabetical Order
        //----------------------------------------------------------------------------------------------
        public void LogonToConnection(string address, string userName, string password)
        {
            // Logs the user name and address; the password is not written.
            log.Info("LogonToConnection: username = " + userName + " address = " + address);
            // The address must be set first so that Send in Logon goes to the new server.
            Director.SetAddressAndPort(address);
            Logon(userName, password);
        }

        public override void ProcessMessage(string data)
        {
            // A message without a command tag gives the TagUnknown default, which matches no
            // command below and is logged as unknown.
            var command = Director.GetTag(data, Utils.Commands.TagCommand, Utils.Commands.TagUnknown);

            if (command == null)
                return;

            log.Info("ProcessMessage: data = " + data);
            log.Info("ProcessMessage: command = " + command);

            if (command == Utils.Commands.CommandCheckMasterLoginResponse)
            {
                // Posts the whole raw reply so the dialog can read the result and description tags
                // itself.
                PostMessageToUI("LoginUpdate", data);
            }
            else
            {
                log.Error(string.Format(CultureInfo.InvariantCulture, "Unknown Command: {0}", command));
            }
        }

        public override void ReceiveMessageFromDataManager(string message, object data)
        {
            log.Info("ReceiveMessageFromDataManager: message = " + message + " data = " + data);

            switch (message)
            {
                // Every other message is logged above and then ignored.
                case "LogonReject":
                    PostMessageToUI("LogonReject", data);
                    break;
            }
        }

        private string BuildLogonMessage(string username, string password)
        {
            var sb = new StringBuilder();
            // The message is header, login element, password element, then trailer. The user name
            // and password are inserted with their markup characters escaped.
            sb.Append(CommonMessageHeader(Name, Utils.Commands.CommandCheckMasterLoginRequest));
            // SecurityElement.Escape turns markup characters into entities, so a name like "a<b"
            // is sent as "a&lt;b" and cannot break the surrounding elements.
            sb.Append(string.Format(CultureInfo.InvariantCulture, "<{0}>{1}</{2}>", Utils.Commands.TagLogin, System.Security.SecurityElement.Escape(username), Utils.Commands.TagLogin));
            sb.Append(string.Format(CultureInfo.InvariantCulture, "<{0}>{1}</{2}>", Utils.Commands.TagPassword, System.Security.SecurityElement.Escape(password), Utils.Commands.TagPassword));
            sb.Append(CommonMessageTrailer());

            return sb.ToString();
        }

        private void Logon(string username, string password)
        {
            // Stored before sending because the dialog saves Director.MasterLogin as the default
            // user name when the reply reports success.
            Director.MasterLogin = username;
            Director.Send(BuildLogonMessage(username, password));
        }

        public int PingManager()
        {
            // These three only pass the call on to Director and return its result.
            return Director.PingManager();
        }

        public bool TestConnect()
        {
            return Director.TestConnect();
        }

        public bool TestManagerLogin()
        {
            return Director.TestManagerLogin();
        }
    }
}
