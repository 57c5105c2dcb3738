/*
 * Relays between the main window and the rest of the program. Public methods send named commands
 * to sibling data managers addressed as "<Assembly>.<Name>DataManager", or send a master-data
 * request to the director. Incoming director messages are routed by their command tag, and a
 * master-data response is parsed into a SummaryDetails and posted to the UI as
 * "SummaryDetailsResponse". Balance and client-count updates from other data managers are
 * forwarded to the UI under the same message names.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Text;
using log4net;
using MultiMAMConfigurationTool.Models;
using MultiMAMConfigurationTool.Utils;

namespace MultiMAMConfigurationTool
{
    public sealed class MainWindowDataManager : WpfBaseManager
    {
        private static readonly ILog log =
            LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Prefix used to build the addresses of sibling data managers, so it must match the prefix
        /// of their class names.
        /// </summary>
        public override string Assembly
        {
            get { return "MultiMAMConfigurationTool"; }
        }

        public override string ClassName
        {
            get { return "MultiMAMConfigurationTool.MainWindowDataManager"; }
        }

        public override string Name
        {
            get { return "MainWindowDataManager"; }
        }

        /// <summary>
        /// Each sibling command sends the command name both as the message and as its payload.
        /// </summary>
        public void ClearSubOrders()
        {
            Director.SendMessageToDataManager(string.Format(CultureInfo.InvariantCulture,
                "{0}.SubOrdersDataManager", Assembly),
                "ClearCollection", "ClearCollection");
        }

        public void GetAllocationDetails()
        {
            Director.SendMessageToDataManager(string.Format(CultureInfo.InvariantCulture,
                "{0}.AllocationsDataManager", Assembly),
                "QuerySettings", "QuerySettings");
        }

        public void GetMasterDetails()
        {
            // Goes to the director rather than to a data manager; a master-data response is
            // handled in ProcessMessage.
            Director.Send(BuildMasterDataRequest());
        }

        public void GetMasterOrders()
        {
            Director.SendMessageToDataManager(string.Format(CultureInfo.InvariantCulture,
                "{0}.MasterOrdersDataManager", Assembly), 
                "GetMasterOrders", 
                "GetMasterOrders");
        }

        public void ClearMasterOrders()
        {
            Director.SendMessageToDataManager(string.Format(CultureInfo.InvariantCulture,
                "{0}.MasterOrdersDataManager", Assembly),
                "ClearCollection", "ClearCollection");
        }
        /// <summary>
        /// Reads the command tag from the raw message; only the master-data response is handled,
        /// and any other command is logged as an error.
        /// </summary>
        public override void ProcessMessage(string data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            string command = Director.GetTag(data, Commands.TagCommand, Commands.TagUnknown);

            if (command == null)
            {
                return;
            }

            if (command == Commands.CommandGetMasterDataResponse)
            {
                PostMessageToUI("SummaryDetailsResponse", BuildSummaryDetailsResponse(data));
            }
            else
            {
                log.Error(string.Format(CultureInfo.InvariantCulture,
                                              "Unknown Command: {0}", command));
            }
        }

        /// <summary>
        /// Passes the two known messages through to the UI unchanged so MainWindow can update its
        /// summary; any other message is dropped without logging.
        /// </summary>
        public override void ReceiveMessageFromDataManager(string message, object data)
        {
            if (message == null)
            {
                throw new ArgumentNullException("message");
            }

            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            switch (message)
            {
                case "UpdateActiveInactiveLabels":
                    PostMessageToUI("UpdateActiveInactiveLabels", data);
                    break;

                case "UpdateMasterBalance":
                    PostMessageToUI("UpdateMasterBalance", data);
                    break;

                default:
                    break;
            }
        }

        public void UpdateAllocationDetails()
        {
            Director.SendMessageToDataManager(string.Format(CultureInfo.InvariantCulture,
                "{0}.AllocationsDataManager", Assembly),
                "UpdateSettings", "UpdateSettings");
        }

        /// <summary>
        /// Wraps the director's master login in a login element, placed between the common header,
        /// marked as a master-data request from this manager, and the common trailer.
        /// </summary>
        private string BuildMasterDataRequest()
        {
            var inner = new StringBuilder();
            inner.Append(CommonMessageHeader(Name, Commands.CommandGetMasterDataRequest));

            // Master tag
            inner.Append(string.Format(CultureInfo.InvariantCulture, "<{0}>{1}</{2}>",
                            Commands.TagLogin, Director.MasterLogin, Commands.TagLogin));
            inner.Append(CommonMessageTrailer());
            return (inner.ToString());
        }

        /// <summary>
        /// Reads each summary field from its own tag in the response, passing an empty string as
        /// the default for every tag, and returns the new object for posting to the UI.
        /// </summary>
        private SummaryDetails BuildSummaryDetailsResponse(string data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            var details = new SummaryDetails
                              {
                                  Login = Director.GetTag(data, Commands.TagLogin, String.Empty),
                                  UserName = Director.GetTag(data, Commands.TagUserName, String.Empty),
                                  DepositCurrency = Director.GetTag(data, Commands.TagDepositCurrency, String.Empty),
                                  ClientGroup = Director.GetTag(data, Commands.TagClientGroup, String.Empty),
                                  ActiveClients = Director.GetTag(data, Commands.TagActiveClients, String.Empty),
                                  InactiveClients = Director.GetTag(data, Commands.TagInactiveClients, String.Empty),
                                  AllocationRule = Director.GetTag(data, Commands.TagAllocationRule, String.Empty),
                                  MasterBalance = Director.GetTag(data, Commands.TagMasterBalance, String.Empty)
                              };

            return details;
        }
    }
}
