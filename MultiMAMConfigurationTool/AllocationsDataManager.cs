/*
 * Requests account allocation settings from the server and receives them as tag-delimited text
 * messages. Replies that come in several blocks are assembled into one shared account list, and
 * only the settings the user changed are sent back. WpfBaseManager builds the message envelopes,
 * tracks blocks being parsed on pool threads, and forwards results to the owning window or user
 * control. AllocationsDataManager runs the reply protocol on top of it: the first block clears the
 * stored state, each earlier block is parsed in the background while the next block is requested,
 * and the last block waits for those parses before finishing. The account list and the snapshot of
 * server values are guarded by one static lock shared by every instance.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using log4net;
using MultiMAMConfigurationTool.Models;
using MultiMAMConfigurationTool.Utils;

namespace MultiMAMConfigurationTool
{
    /// <summary>
    /// Holds the server's last reported values of the three editable settings of one account, so
    /// that an update carries only the settings that differ from them.
    /// </summary>
    internal struct AllocationReadOnlyFields
    {
        public int Excluded { get; set; }
        public int LotFactor { get; set; }
        public double RiskFactor { get; set; }
    }

    /// <summary>
    /// Base for data managers that build and send envelope messages and post their results to the
    /// UI element held in WindowOwner.
    /// </summary>
    public class WpfBaseManager : Manager
    {
        // Blocks handed to a pool thread by QueueBlock and not parsed yet
        private int _blocksInBackground;

        public override string Assembly
        {
            get { return "MultiMAMConfigurationTool"; }
        }

        public override string ClassName
        {
            get { return "MultiMAMConfigurationTool.WpfBaseManager"; }
        }

        public override string Name
        {
            get { return "WpfBaseManager"; }
        }

        /// <summary>
        /// Only a WpfBaseWindow or a WpfBaseUserControl is served by PostMessageToUI; any other
        /// element, or null, means posted messages are dropped.
        /// </summary>
        public System.Windows.UIElement WindowOwner { get; set; }

        /// <summary>
        /// Asks the server for the next block of a reply. It reuses the reply's unique id instead
        /// of generating a new one, and names the master login the reply was for.
        /// </summary>
        public void GetNextAllocationMessageBlock(string uid, int masterLogin)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(CommonMessageHeader(Name, Commands.CommandGetNextBlock, uid));
            sb.Append(String.Format("<{0}>{1}</{2}>", Commands.TagLogin, masterLogin.ToString(), Commands.TagLogin));
            sb.Append(CommonMessageTrailer());
            Director.Send(sb.ToString());
        }

        /// <summary>
        /// Opens an envelope with the TagStart element (closed by CommonMessageTrailer), a protocol
        /// version fixed at 1, the command, the owner and a fresh id from GenerateId. A null owner
        /// or command throws.
        /// </summary>
        protected static string CommonMessageHeader(string owner, string command)
        {
            if (owner == null)
                throw new ArgumentNullException("owner");
            if (command == null)
                throw new ArgumentNullException("command");

            StringBuilder sb = new StringBuilder();
            sb.Append(string.Format(CultureInfo.InvariantCulture, "<{0}>", Commands.TagStart));
            sb.Append(string.Format(CultureInfo.InvariantCulture, "<{0}>{1}</{2}>", Commands.TagVersion, 1, Commands.TagVersion));
            sb.Append(string.Format(CultureInfo.InvariantCulture, "<{0}>{1}</{2}>", Commands.TagCommand, command, Commands.TagCommand));
            sb.Append(string.Format(CultureInfo.InvariantCulture, "<{0}>{1}</{2}>", Commands.TagOwner, owner, Commands.TagOwner));
            sb.Append(string.Format(CultureInfo.InvariantCulture, "<{0}>{1}</{2}>", Commands.UniqueId, GenerateId(), Commands.UniqueId));

            return sb.ToString();
        }

        /// <summary>
        /// Builds the same envelope as the two-argument overload, but with the caller's unique id;
        /// it is used to continue an existing reply.
        /// </summary>
        protected static string CommonMessageHeader(string owner, string command, string uid)
        {
            if (owner == null)
                throw new ArgumentNullException("owner");
            if (command == null)
                throw new ArgumentNullException("command");

            StringBuilder sb = new StringBuilder();
            sb.Append(string.Format(CultureInfo.InvariantCulture, "<{0}>", Commands.TagStart));
            sb.Append(string.Format(CultureInfo.InvariantCulture, "<{0}>{1}</{2}>", Commands.TagVersion, 1, Commands.TagVersion));
            sb.Append(string.Format(CultureInfo.InvariantCulture, "<{0}>{1}</{2}>", Commands.TagCommand, command, Commands.TagCommand));
            sb.Append(string.Format(CultureInfo.InvariantCulture, "<{0}>{1}</{2}>", Commands.TagOwner, owner, Commands.TagOwner));
            sb.Append(string.Format(CultureInfo.InvariantCulture, "<{0}>{1}</{2}>", Commands.UniqueId, uid, Commands.UniqueId));

            return sb.ToString();
        }

        /// <summary>
        /// Closes the TagStart element opened by either CommonMessageHeader overload, so every
        /// message must end with it.
        /// </summary>
        protected static string CommonMessageTrailer()
        {
            return string.Format(CultureInfo.InvariantCulture, "</{0}>", Commands.TagStart);
        }

        /// <summary>
        /// Parses a block that is not the last of its reply on a pool thread; WaitForQueuedBlocks
        /// waits for every block queued here.
        /// </summary>
        protected void QueueBlock(WaitCallback parse, object state)
        {
            // The counter goes up before the work item is queued, so WaitForQueuedBlocks cannot
            // see zero in the gap before the pool thread starts.
            Interlocked.Increment(ref _blocksInBackground);
            ThreadPool.QueueUserWorkItem(s =>
            {
                try
                {
                    parse(s);
                }
                finally
                {
                    // Decrementing in finally releases a waiting WaitForQueuedBlocks even when
                    // parse throws.
                    Interlocked.Decrement(ref _blocksInBackground);
                }
            }, state);
        }

        /// <summary>
        /// Called for the last block of a reply, so that it is parsed after the earlier ones.
        /// </summary>
        protected void WaitForQueuedBlocks()
        {
            // Busy-waits on the calling thread until the counter drains. Queued blocks may finish
            // in any order among themselves; only the last block is held back behind all of them.
            SpinWait.SpinUntil(() => Volatile.Read(ref _blocksInBackground) == 0);
        }

        /// <summary>
        /// Forwards a result to WindowOwner, trying a window first and then a user control. It is
        /// called from pool threads for background blocks as well as from the receiving thread, and
        /// it does no thread switching itself.
        /// </summary>
        protected void PostMessageToUI(string type, object data)
        {
            if (type == null)
                throw new ArgumentNullException("type");
            if (data == null)
                throw new ArgumentNullException("data");
            if (data == (object)"")
                throw new ArgumentNullException("data");

            WpfBaseWindow window = WindowOwner as WpfBaseWindow;
            if (window != null)
            {
                window.OnDataManagerMessage(type, data);
                return;
            }

            WpfBaseUserControl userControl = WindowOwner as WpfBaseUserControl;
            if (userControl != null)
            {
                userControl.OnDataManagerMessage(type, data);
            }
        }

        /// <summary>
        /// Builds a unique id string to be used in each outgoing data message
        /// </summary>
        /// <returns>hexadecimal unique string</returns>
        private static string GenerateId()
        {
            long ticks;
            var guid = Guid.NewGuid();

            {
                // Multiplies together each of the GUID's 16 bytes plus one, starting from 1;
                // adding one keeps a zero byte from zeroing the product.
                ticks = guid.ToByteArray().Aggregate(1L, (current, b) => current * (b + 1));
            }
            // Subtracts the current local time in ticks and formats the result as lowercase
            // hexadecimal.
            return string.Format(CultureInfo.InvariantCulture, "{0:x}", ticks - DateTime.Now.Ticks);
        }
    }

    /// <summary>
    /// Manager class that handles allocation data
    /// </summary>
    public sealed class AllocationsDataManager : WpfBaseManager
    {
        #region Private fields

        /// <summary>
        /// For example, 60 changed accounts go out as packets of 25, 25 and 10 entries.
        /// </summary>
        private const int ChunkSize = 25; // determines how many accounts will go per each data block

        /// <summary>
        /// Because the lock is static, it serializes list access across all instances, including
        /// background block parses.
        /// </summary>
        private static readonly object _locker = new object();

        /// <summary>
        /// Accumulates accounts across every block of a reply and is cleared when block 1 arrives.
        /// </summary>
        private readonly List<AllocationData> _list = new List<AllocationData>(); // list of allocation objects returned from the server

        // Read only fields that cannot be changed once an allocation has been created
        private readonly Dictionary<string, AllocationReadOnlyFields> _serverCopyOfAllocationReadOnlyFields = new Dictionary<string, AllocationReadOnlyFields>();

        #endregion

        #region Public properties

        /// <summary>
        /// This value is combined with manager names when messages are routed, e.g.
        /// "MultiMAMConfigurationTool.MainWindowDataManager".
        /// </summary>
        public override string Assembly
        {
            get { return "MultiMAMConfigurationTool"; }
        }

        public override string ClassName
        {
            get { return "MultiMAMConfigurationTool.AllocationsDataManager"; }
        }

        public override string Name
        {
            get { return "AllocationsDataManager"; }
        }

        #endregion

        #region Logging

        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #region Public methods

        /// <summary>
        /// sends a message to the data manager to get allocation settings from the server
        /// </summary>
        public void GetAllocationDetails()
        {
            // Routes "QuerySettings" back to this manager through the Director;
            // ReceiveMessageFromDataManager then sends the get request. The data argument repeats
            // the message name, which satisfies that method's non-null check.
            Director.SendMessageToDataManager(String.Format(CultureInfo.InvariantCulture, "{0}.AllocationsDataManager", Assembly),
                                              "QuerySettings",
                                              "QuerySettings");
        }

        /// <summary>
        /// Processes incoming data packet from the server
        /// </summary>
        /// <param name="data">incoming packet as string with encapsulated commands</param>
        public override void ProcessMessage(string data)
        {
            if (data == null)
                throw new ArgumentNullException("data");

            // Messages without a command tag are ignored; unknown commands are only logged.
            string command = Director.GetTag(data, Commands.TagCommand, Commands.TagUnknown);
            if (command == null)
                return;

            // Check for response to the get requests
            if (command == Commands.CommandGetAllocationResponse)
            {
                // A missing or empty uid is logged, and the message is dropped before any state
                // changes.
                string uniqueId = Director.GetTag(data, Commands.UniqueId, String.Empty);
                if (string.IsNullOrEmpty(uniqueId))
                {
                    log.Error("Unique id is null or empty for incoming message");
                    return;
                }

                // int.Parse throws FormatException when the block tag is absent, because the
                // fallback is an empty string. Block numbers start at 1, so 0 is rejected.
                int currentBlock = int.Parse(Director.GetTag(data, Commands.TagBlock, String.Empty), CultureInfo.InvariantCulture);
                if (currentBlock == 0)
                {
                    log.Error(string.Format(CultureInfo.InvariantCulture, "current block for incoming message with unique id {0} is 0", uniqueId));
                    return;
                }

                int totalBlocks = int.Parse(Director.GetTag(data, Commands.TagTotalBlocks, string.Empty), CultureInfo.InvariantCulture);
                if (totalBlocks == 0)
                {
                    log.Error(string.Format(CultureInfo.InvariantCulture, "total blocks for message with unique id {0} is 0", uniqueId));
                    return;
                }

                // The first block starts a new reply, so accounts and server values from any
                // earlier reply are discarded before new ones are added.
                if (currentBlock == 1)
                {
                    lock (_locker)
                    {
                        if (_list.Count > 0)
                            _list.Clear();

                        if (_serverCopyOfAllocationReadOnlyFields.Count > 0)
                            _serverCopyOfAllocationReadOnlyFields.Clear();
                    }
                }

                // With 3 total blocks, blocks 1 and 2 are queued for background parsing and each
                // requests the next block, while block 3 takes the else branch. A negative total
                // also takes the else branch.
                if (totalBlocks > 0 && currentBlock != totalBlocks)
                {
                    // The block is queued before the next block is requested, so parsing overlaps
                    // the round trip to the server.
                    UpdateCollectionInBackground(data, currentBlock, totalBlocks, uniqueId);

                    // The reply's login tag is echoed back in the next-block request; if the tag
                    // is missing, int.Parse throws.
                    var login = int.Parse(Director.GetTag(data, Commands.TagLogin, String.Empty), CultureInfo.InvariantCulture);
                    GetNextAllocationMessageBlock(uniqueId, login);
                }
                else
                {
                    log.Info(string.Format(CultureInfo.InvariantCulture, "Processing block {0} of {1} for message uid {2}", currentBlock, totalBlocks, uniqueId));
                    // Waits until the earlier blocks have been added to _list, so this block's
                    // accounts come after them and the posted list is complete.
                    WaitForQueuedBlocks();
                    // Posts the whole accumulated list, not just this block's accounts.
                    PostMessageToUI("AllocationsDataResponse", ParseAllocationDataResponse(data));
                    // Counts and balance are refreshed only after the last block, once _list
                    // holds every account.
                    UpdateActiveInactiveLabels();
                    // The master balance is taken from the last block only.
                    UpdateMasterBalance(data);
                }

                return;
            }

            // Check for response to the update requests
            if (command == Commands.CommandUpdateAllocationResponse)
            {
                // Not implemented
                return;
            }

            log.Error(string.Format(CultureInfo.InvariantCulture, "Unknown Command: {0}", command));
        }

        /// <summary>
        /// Dispatches messages routed through the Director. data must be non-null for every
        /// message, and unrecognised messages are ignored.
        /// </summary>
        public override void ReceiveMessageFromDataManager(string message, object data)
        {
            if (message == null)
                throw new ArgumentNullException("message");
            if (data == null)
                throw new ArgumentNullException("data");

            switch (message)
            {
                case "QuerySettings":
                    GetAllocationSettings();
                    return;

                case "UpdateSettings":
                    UpdateAllocationSettings();
                    return;

                case "UpdateAllocationRule":
                    // data is passed on to the UI unchanged.
                    UpdateAllocationRule(data);
                    break;
            }
        }

        /// <summary>
        /// A public entry point that sends the changed settings directly, the same as the
        /// "UpdateSettings" message.
        /// </summary>
        public void UpdateAllocationDetails()
        {
            UpdateAllocationSettings();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Builds a request packet to request allocations
        /// </summary>
        /// <returns>String representing properly constructed command for a request to get allocations from the server</returns>
        private string BuildGetAllocationsRequest()
        {
            // The get request carries only the envelope and the master login, with its id coming
            // from GenerateId.
            var sb = new StringBuilder();

            sb.Append(CommonMessageHeader(Name, Commands.CommandGetAllocationRequest));
            sb.Append(String.Format(CultureInfo.InvariantCulture, "<{0}>{1}</{2}>", Commands.TagLogin, Director.MasterLogin, Commands.TagLogin));
            sb.Append(CommonMessageTrailer());

            return sb.ToString();
        }

        /// <summary>
        /// Splits the data into blocks according to the ChunkSize constant and returns the packets to be sent to the server
        /// </summary>
        private IEnumerable<string> NewBuildUpdateAllocationDataRequest()
        {
            var dataPackets = new List<string>();

            int currentIndex = 0;
            var sb = new StringBuilder();
            StringBuilder sbTemp;

            AllocationReadOnlyFields fields;

            // create send command packet
            // attach header
            lock (_locker)
            {
                // Iterating under the lock keeps background parses from changing _list while
                // packets are built.
                foreach (var dataItem in _list)
                {
                    // A new header starts whenever the current packet is empty. If the account
                    // then adds no entry, the next iteration clears and rebuilds the same header,
                    // so no duplicate header is emitted.
                    if (currentIndex == 0)
                    {
                        sb.Clear();
                        sb.Append(CommonMessageHeader(Name, Commands.CommandUpdateAllocationRequest));
                        sb.Append(String.Format(CultureInfo.InvariantCulture, "<{0}>{1}</{2}>", Commands.TagLogin, Director.MasterLogin, Commands.TagLogin));

                        // data section
                        sb.Append(String.Format(CultureInfo.InvariantCulture, "<{0}>", Commands.TagAllocations));
                    }
                    sbTemp = new StringBuilder();

                    // Accounts with a server snapshot send only their changed settings; accounts
                    // without one send all three.
                    if (_serverCopyOfAllocationReadOnlyFields.ContainsKey(dataItem.Login.ToString()))
                    {
                        fields = _serverCopyOfAllocationReadOnlyFields[dataItem.Login.ToString()];

                        if (fields.Excluded != dataItem.Excluded)
                        {
                            sbTemp.Append(String.Format(CultureInfo.InvariantCulture, "<{0}>{1}</{2}>", Commands.TagSubExcluded, dataItem.Excluded.ToString(CultureInfo.InvariantCulture), Commands.TagSubExcluded));
                        }

                        if (fields.LotFactor != dataItem.LotFactor)
                        {
                            sbTemp.Append(String.Format(CultureInfo.InvariantCulture, "<{0}>{1}</{2}>", Commands.TagSubLotFactor, dataItem.LotFactor.ToString(CultureInfo.InvariantCulture), Commands.TagSubLotFactor));
                        }

                        // Any nonzero difference counts as a change, because double.Epsilon is the
                        // smallest positive double.
                        var difference = Math.Abs(fields.RiskFactor - dataItem.RiskMultiplierFactor);
                        if (difference > double.Epsilon)
                        {
                            sbTemp.Append(String.Format(CultureInfo.InvariantCulture, "<{0}>{1}</{2}>", Commands.TagSubBalanceMultiplier, dataItem.RiskMultiplierFactor.ToString(CultureInfo.InvariantCulture), Commands.TagSubBalanceMultiplier));
                        }

                        // An account whose three settings all match the snapshot adds nothing and
                        // does not use up an index.
                        if (sbTemp.Length > 0)
                        {
                            // Entry tags are numbered from 0 within each packet, giving
                            // TagAllocation0 through TagAllocation24, while incoming replies
                            // number their entries from 1.
                            sb.Append(String.Format(CultureInfo.InvariantCulture, "<{0}{1}>", Commands.TagAllocation, currentIndex));
                            sb.Append(String.Format(CultureInfo.InvariantCulture, "<{0}>{1}</{2}>", Commands.TagSubLogin, dataItem.Login, Commands.TagSubLogin));
                            sb.Append(sbTemp.ToString());
                            sb.Append(String.Format(CultureInfo.InvariantCulture, "</{0}{1}>", Commands.TagAllocation, currentIndex));
                            currentIndex++;

                            sbTemp.Clear();
                        }
                    }
                    else
                    {
                        sb.Append(String.Format(CultureInfo.InvariantCulture, "<{0}{1}>", Commands.TagAllocation, currentIndex));
                        sb.Append(String.Format(CultureInfo.InvariantCulture, "<{0}>{1}</{2}>", Commands.TagSubLogin, dataItem.Login, Commands.TagSubLogin));
                        sb.Append(String.Format(CultureInfo.InvariantCulture, "<{0}>{1}</{2}>", Commands.TagSubExcluded, dataItem.Excluded.ToString(CultureInfo.InvariantCulture), Commands.TagSubExcluded));
                        sb.Append(String.Format(CultureInfo.InvariantCulture, "<{0}>{1}</{2}>", Commands.TagSubBalanceMultiplier, dataItem.RiskMultiplierFactor.ToString(CultureInfo.InvariantCulture), Commands.TagSubBalanceMultiplier));
                        sb.Append(String.Format(CultureInfo.InvariantCulture, "<{0}>{1}</{2}>", Commands.TagSubLotFactor, dataItem.LotFactor.ToString(CultureInfo.InvariantCulture), Commands.TagSubLotFactor));
                        sb.Append(String.Format(CultureInfo.InvariantCulture, "</{0}{1}>", Commands.TagAllocation, currentIndex));
                        currentIndex++;
                    }

                    // A full packet gets its closing tag, entry count and trailer. Resetting the
                    // index to 0 makes the next account start a new packet.
                    if (currentIndex == ChunkSize)
                    {
                        sb.Append(String.Format(CultureInfo.InvariantCulture, "</{0}>", Commands.TagAllocations));

                        sb.Append(String.Format(CultureInfo.InvariantCulture, "<{0}>{1}</{2}>", Commands.TagAllocationCount, currentIndex.ToString(CultureInfo.InvariantCulture), Commands.TagAllocationCount));
                        sb.Append(CommonMessageTrailer());

                        dataPackets.Add(sb.ToString());

                        currentIndex = 0;
                    }
                }
            }

            // Closes a partial last packet. Nothing is added here when the entry count ended at a
            // multiple of 25 or when no account changed.
            if (currentIndex > 0)
            {
                sb.Append(String.Format(CultureInfo.InvariantCulture, "</{0}>", Commands.TagAllocations));

                sb.Append(String.Format(CultureInfo.InvariantCulture, "<{0}>{1}</{2}>", Commands.TagAllocationCount, currentIndex.ToString(CultureInfo.InvariantCulture), Commands.TagAllocationCount));
                sb.Append(CommonMessageTrailer());

                dataPackets.Add(sb.ToString());
            }

            // The list is empty when no account differs from its snapshot.
            return dataPackets;
        }

        /// <summary>
        /// Sends a request to the server to get the allocation settings
        /// </summary>
        private void GetAllocationSettings()
        {
            Director.Send(BuildGetAllocationsRequest());
        }

        /// <summary>
        /// Builds Allocation object from an incoming command string
        /// </summary>
        /// <param name="data">incoming command string containing allocation data</param>
        /// <param name="token">incoming command token (command name)</param>
        /// <returns>Allocation data object filled with data</returns>
        private AllocationData GetIndividualAllocationData(string data, string token)
        {
            if (data == null)
                throw new ArgumentNullException("data");
            if (token == null)
                throw new ArgumentNullException("token");

            // MT4 Compatibility fix, change unicode true/false to 0/1 for full account management checkbox state 
            var fixedData = data.Replace("<Ex>true</Ex>", "<Ex>0</Ex>");
            // Together with the line above, this turns true into 0 and false into 1 in the Ex tag;
            // any other Ex content reaches int.Parse unchanged.
            fixedData = fixedData.Replace("<Ex>false</Ex>", "<Ex>1</Ex>");

            // A missing ShowFullExc tag falls back to an empty string, which makes int.Parse
            // throw; any nonzero value maps to true. This int.Parse uses the current culture.
            var showFullExcluded = int.Parse(Director.GetTag(fixedData, (token + Commands.ShowFullExc), string.Empty));
            var showFullExcludedBool = (showFullExcluded != 0);

            // Each field is looked up as the token followed by the field's tag name. A missing lot
            // factor or multiplier defaults to 1, a missing login or excluded value throws on
            // conversion, and text fields default to empty.
            var alloc = new AllocationData
                {
                    Login = Convert.ToInt32(Director.GetTag(fixedData, (token + Commands.TagSubLogin), string.Empty)),
                    Name = Director.GetTag(fixedData, (token + Commands.TagSubName), string.Empty),
                    Group = Director.GetTag(fixedData, (token + Commands.TagSubgroup), string.Empty),
                    Leverage = Director.GetTag(fixedData, (token + Commands.TagSubLeverage), string.Empty),
                    Balance = Director.GetTag(fixedData, (token + Commands.TagSubBalance), string.Empty),
                    Equity = Director.GetTag(fixedData, (token + Commands.TagSubEquity), string.Empty),
                    Margin = Director.GetTag(fixedData, (token + Commands.TagSubMargin), string.Empty),
                    FreeMargin = Director.GetTag(fixedData, (token + Commands.TagSubFreeMargin), string.Empty),
                    Excluded = int.Parse(Director.GetTag(fixedData, (token + Commands.TagSubExcluded), string.Empty)),
                    ShowFullExc = showFullExcludedBool,
                    LotFactor = int.Parse(Director.GetTag(fixedData, (token + Commands.TagSubLotFactor), "1")),
                    RiskMultiplierFactor = Convert.ToDouble(Director.GetTag(fixedData, (token + Commands.TagSubBalanceMultiplier), "1"), CultureInfo.InvariantCulture.NumberFormat)
                };

            return alloc;
        }

        /// <summary>
        /// Parses the data comming from the server and builds a collection of Allocation objects used by the UI
        /// </summary>
        /// <param name="data">incomming data string</param>
        /// <returns>an enumeration of allocation objects</returns>
        private IEnumerable<AllocationData> ParseAllocationDataResponse(string data)
        {
            if (data == null)
                throw new ArgumentNullException("data");

            // The number of accounts in this block; entries 1 through this count are read.
            int allocationCount = int.Parse(Director.GetTag(data, Commands.TagAllocationCount, string.Empty), CultureInfo.InvariantCulture);

            lock (_locker)
            {
                for (int i = 1; i <= allocationCount; i++)
                {
                    var alloc = GetIndividualAllocationData(data, String.Format(CultureInfo.InvariantCulture, "{0}/{1}{2}/", Commands.TagAllocations, Commands.TagAllocation, i));
                    _list.Add(alloc);

                    // This snapshot is what NewBuildUpdateAllocationDataRequest later compares
                    // against to find changed settings.
                    var readonlyValues = new AllocationReadOnlyFields
                        {
                            Excluded = alloc.Excluded,
                            LotFactor = alloc.LotFactor,
                            RiskFactor = alloc.RiskMultiplierFactor
                        };

                    // A login seen twice keeps the values from its latest entry, while _list keeps
                    // both entries.
                    if (!_serverCopyOfAllocationReadOnlyFields.ContainsKey(alloc.Login.ToString()))
                    {
                        _serverCopyOfAllocationReadOnlyFields.Add(alloc.Login.ToString(), readonlyValues);
                    }
                    else
                    {
                        _serverCopyOfAllocationReadOnlyFields[alloc.Login.ToString()] = readonlyValues;
                    }
                }
            }


            // Returns a copy taken under the lock, so later blocks do not change the list the UI
            // enumerates.
            lock (_locker)
            {
                return new List<AllocationData>(_list);
            }
        }

        /// <summary>
        /// Recalculates active/inactive accounts and updates corresponding UI labels
        /// </summary>
        private void UpdateActiveInactiveLabels()
        {
            IEnumerable<AllocationData> inactive;

            lock (_locker)
            {
                // find inactive subscribers
                inactive = _list.Where(d => ((d.Excluded == 1) || (d.Excluded == 2)));

                // Where is lazy, so Count() runs here inside the lock. The tuple is (total
                // accounts, accounts with Excluded 1 or 2).
                Director.SendMessageToDataManager(string.Format(CultureInfo.InvariantCulture, "{0}.MainWindowDataManager", Assembly),
                                                  "UpdateActiveInactiveLabels",
                                                  new Tuple<int, int>(_list.Count, inactive.Count()));
            }
        }

        /// <summary>
        /// Posts a message to the UI about the result of a transaction on the server
        /// </summary>
        /// <param name="data">data from the server comming in as a string</param>
        private void UpdateAllocationRule(object data)
        {
            PostMessageToUI("AllocationRuleUpdate", data);
        }

        /// <summary>
        /// Sends the changed allocation settings to the server and refreshes the active/inactive labels
        /// </summary>
        private void UpdateAllocationSettings()
        {
            // ToList builds the packets once, so Any and the send loop see the same list.
            var updatesToBeSent = NewBuildUpdateAllocationDataRequest().ToList();
            // When no account differs from its snapshot, nothing is sent and the labels are left
            // as they are.
            if (!updatesToBeSent.Any())
            {
                log.Info("No updates to be sent");
                return;
            }

            foreach (var update in updatesToBeSent)
            {
                // Packets are sent in list order, one Director.Send call each.
                Director.Send(update);
            }

            UpdateActiveInactiveLabels();
        }

        /// <summary>
        /// Wraps a block that is not the last one for QueueBlock; the tuple carries the raw block
        /// text, plus the block numbers and uid used for logging.
        /// </summary>
        private void UpdateCollectionInBackground(string data, int currentBlock, int totalBlocks, string uid)
        {
            var worker_thread = new WaitCallback(
                state =>
                    {
                        // The as-cast guards against state of another type. Such a block is logged
                        // and dropped, while QueueBlock's finally still decrements the counter.
                        var result = state as Tuple<string, int, int, string>;
                        if (result == null)
                        {
                            log.Error("UpdateCollectionInBackground: argument passed to worker thread is null");
                            return;
                        }

                        log.Info(string.Format(CultureInfo.InvariantCulture, "Processing block {0} of {1} for message uid {2}", result.Item2, result.Item3, result.Item4));
                        // Each background block posts the list accumulated so far, so the UI
                        // receives a growing list after every block.
                        PostMessageToUI("AllocationsDataResponse", ParseAllocationDataResponse(result.Item1));
                    });

            QueueBlock(worker_thread, Tuple.Create(data, currentBlock, totalBlocks, uid));
        }

        /// <summary>
        /// The balance is recalculated whenever the server sends the response , it comes in from a new request,
        /// and is sent down to the accounts tab to update the balance value.
        /// </summary>
        /// <param name="data">data received from the server</param>
        private void UpdateMasterBalance(string data)
        {
            if (data == null)
                throw new ArgumentNullException("data");

            // Forwards the raw master balance text; if the tag is missing, an empty string is
            // sent.
            Director.SendMessageToDataManager(string.Format(CultureInfo.InvariantCulture, "{0}.MainWindowDataManager", Assembly),
                                              "UpdateMasterBalance",
                                              Director.GetTag(data, Commands.TagMasterBalance, string.Empty));
        }
        /// <summary>
        /// Totals the balance of accounts with Excluded 0 or 2. Balances are parsed with
        /// Convert.ToDecimal under the current culture, a failing value is rethrown with its text
        /// in the message, and an empty list gives 0.
        /// </summary>
        public decimal RetrieveSumOfSubAccounts()
        {
            var balanceTotal = new decimal(0);

            foreach (AllocationData item in _list)
            {
                try
                {
                    //check if excluded
                    if (item.Excluded == 0 || item.Excluded == 2)
                    {
                        balanceTotal = balanceTotal + Convert.ToDecimal(item.Balance);
                    }
                }
                catch (FormatException e)
                {
                    throw new FormatException("Error converting " + item.Balance + " to double. ERROR: " + e.Message);
                }
                catch (OverflowException ex)
                {
                    throw new OverflowException("Error converting " + item.Balance + " to double. ERROR: " + ex.Message);
                }
            }
            return balanceTotal;
        }

        #endregion
    }
}
