/*
 * Receives sub-order responses from the server in numbered blocks, caches the parsed sub-orders
 * per master order number and posts the results to its user control. When the UI asks for a master
 * order, the cached copy is posted if there is one; otherwise the control is told to fetch it,
 * which ends in SendSuborderRequest building and sending a request. Each block other than the last
 * is handed to QueueBlock for parsing while the next block is requested at once. The last block
 * waits for queued blocks, then is parsed on the calling thread. Block 1 of a series empties that
 * master's list, so blocks accumulate only within one series.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Threading;
using log4net;
using MultiMAMConfigurationTool.Models;
using MultiMAMConfigurationTool.Utils;
using Manager = MultiMAMConfigurationTool.Utils.Manager;
using String = System.String;

namespace MultiMAMConfigurationTool
{
    public sealed class SubOrdersDataManager : WpfBaseManager
    {
        #region Member Variables
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Static, so every instance of this manager shares one lock even though each has its own
        /// map; every read and write of the map takes it.
        /// </summary>
        private static readonly object _locker = new object();
        // each master order is mapped to a list of suborders
        private readonly Dictionary<int, List<OrdersData>> _mapOfMasterToSubOrders = new Dictionary<int, List<OrdersData>>();
        #endregion

        #region Properties
        public override string Assembly
        {
            get { return "MultiMAMConfigurationTool"; }
        }

        public override string ClassName
        {
            get { return "MultiMAMConfigurationTool.SubOrdersDataManager"; }
        }

        public override string Name
        {
            get { return "SubOrdersDataManager"; }
        }
        #endregion

        #region Constructor
        public SubOrdersDataManager()
        {
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Only the get-sub-orders response command is processed: a null command is ignored and any
        /// other command is logged. The block, total-block and master-order tags go through
        /// int.Parse, so a non-numeric value, including an empty string, throws FormatException out
        /// of this method.
        /// </summary>
        public override void ProcessMessage(String data)
        {
            if (data == null) throw new ArgumentNullException("data");

            var command = Director.GetTag(data, Commands.TagCommand, Commands.TagUnknown);
            if (command == null) return;

            if (command == Commands.CommandGetSubOrdersResponse)
            {
                var uid = Director.GetTag(data, Commands.UniqueId, String.Empty);
                if (String.IsNullOrEmpty(uid))
                {
                    log.Error("Unique id is null or empty for incoming message");
                    return;
                }

                var currentBlock = int.Parse(Director.GetTag(data, Commands.TagBlock, String.Empty), CultureInfo.InvariantCulture);
                if (currentBlock == 0)
                {
                    log.Error(String.Format(CultureInfo.InvariantCulture, "current block for incoming message with unique id {0} is 0", uid));
                    return;
                }

                var totalBlocks = int.Parse(Director.GetTag(data, Commands.TagTotalBlocks, String.Empty), CultureInfo.InvariantCulture);
                if (totalBlocks == 0)
                {
                    log.Error(String.Format(CultureInfo.InvariantCulture, "total blocks for message with unique id {0} is 0", uid));
                    return;
                }

                var masterOrder = int.Parse(Director.GetTag(data, Commands.TagMasterOrder, String.Empty), CultureInfo.InvariantCulture);

                // first block of a series we do not want to accumulate suborders as the data manager remains a singleton
                if (currentBlock == 1)
                {
                    // Only an existing list is cleared; a master with no entry gets one the first
                    // time ParseSubOrdersResponse runs for it.
                    lock (_locker)
                    {
                        if (_mapOfMasterToSubOrders.ContainsKey(masterOrder))
                        {
                            _mapOfMasterToSubOrders[masterOrder].Clear();
                        }
                    }
                }

                // With totalBlocks 3, blocks 1 and 2 take this branch: each is queued for parsing,
                // and the next block is requested with the same unique id and the login parsed
                // from this response. Block 3 falls through as the last block, and so does any
                // block of a negative total.
                if (totalBlocks > 0 && currentBlock != totalBlocks)
                {
                    UpdateCollectionInBackground(data, masterOrder, currentBlock, totalBlocks, uid);

                    var login = int.Parse(Director.GetTag(data, Commands.TagLogin, String.Empty), CultureInfo.InvariantCulture);
                    GetNextAllocationMessageBlock(uid, login);
                    return;
                }

                log.Info(String.Format(CultureInfo.InvariantCulture, "Processing block {0} of {1} for message uid {2}", currentBlock, totalBlocks, uid));
                // The list posted here is a copy of the cached list, taken once the earlier blocks
                // are parsed.
                WaitForQueuedBlocks();
                // ParseSubOrdersResponse returns a List<OrdersData> typed as IEnumerable, and the
                // user control's as-cast to List<OrdersData> depends on that to show the rows.
                PostMessageToUI("ShowSubOrders", ParseSubOrdersResponse(data, masterOrder));

                return;
            }

            log.Error(String.Format(CultureInfo.InvariantCulture, "Unknown Command: {0}", command));
        }

        /// <summary>
        /// GetSubOrders sets the header, then posts the cached copy or asks the control to fetch.
        /// Its data is unboxed to int, so any other type throws InvalidCastException.
        /// ClearCollection drops every cached master, so later requests go back to the server.
        /// </summary>
        public override void ReceiveMessageFromDataManager(String message, Object data)
        {
            if (message == null) throw new ArgumentNullException("message");
            if (data == null) throw new ArgumentNullException("data");

            switch (message)
            {
                case "GetSubOrders":
                    var masterOrder = (int) data;
                    PostMessageToUI("SetOrderHeader", masterOrder);

                    lock (_locker)
                    {
                        if (_mapOfMasterToSubOrders.ContainsKey(masterOrder))
                        {
                            // GetSubOrdersForMasterOrder takes _locker again; this works because
                            // the lock statement is re-entrant on the same thread.
                            PostMessageToUI("ShowSubOrders", GetSubOrdersForMasterOrder(masterOrder));
                        }
                        else
                        {
                            PostMessageToUI("GetSubOrders", masterOrder);
                        }
                    }
                    break;
                case "ClearCollection":
                    lock (_locker)
                    {
                        _mapOfMasterToSubOrders.Clear();
                    }
                    PostMessageToUI("ClearSubOrders", "ClearCollection");
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Called from the user control's BackgroundWorker, so the request is built and sent off
        /// the UI thread.
        /// </summary>
        public void SendSuborderRequest(int masterOrder)
        {
            Director.Send(BuildGetSubOrdersRequest(masterOrder));
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Appends the common header, then the login and master order as XML-style elements, then
        /// the common trailer. For master order 1234, the second element wraps the text 1234 in
        /// Commands.TagMasterOrder tags. The login comes from Director.MasterLogin.
        /// </summary>
        private String BuildGetSubOrdersRequest(int masterOrder)
        {
            var t = new StringBuilder();
            t.Append(CommonMessageHeader(Name, Commands.CommandGetSubOrdersRequest));
            t.Append(String.Format(CultureInfo.InvariantCulture, "<{0}>{1}</{2}>", Commands.TagLogin, Director.MasterLogin, Commands.TagLogin));
            t.Append(String.Format(CultureInfo.InvariantCulture, "<{0}>{1}</{2}>", Commands.TagMasterOrder, masterOrder, Commands.TagMasterOrder));
            t.Append(CommonMessageTrailer());
            return t.ToString();
        }

        /// <summary>
        /// Reads each field of one sub-order by prefixing its tag name with token, the sub-order's
        /// path within the response; the values are kept as the strings read.
        /// </summary>
        private OrdersData GetIndividualOrderData(String data, String token)
        {
            if (data == null) throw new ArgumentNullException("data");
            if (token == null) throw new ArgumentNullException("token");

            return new OrdersData
            {
                Login = Director.GetTag(data, token + Commands.TagSubLogin, String.Empty),
                Order = Director.GetTag(data, token + Commands.TagSubOrderNumber, String.Empty),
                Symbol = Director.GetTag(data, token + Commands.TagSymbol, String.Empty),
                Command = Director.GetTag(data, token + Commands.TagType, String.Empty),
                Volume = Director.GetTag(data, token + Commands.TagVolume, String.Empty),
                OpenTime = Director.GetTag(data, token + Commands.TagOpenTime, String.Empty),
                OpenPrice = Director.GetTag(data, token + Commands.TagOpenPrice, String.Empty),
                StopLoss = Director.GetTag(data, token + Commands.TagStopLoss, String.Empty),
                TakeProfit = Director.GetTag(data, token + Commands.TagTakeProfit, String.Empty),
                Swap = Director.GetTag(data, token + Commands.TagSwap, String.Empty),
                ClientCommission = Director.GetTag(data, token + Commands.TagCommission, String.Empty),
                ProfitLoss = Director.GetTag(data, token + Commands.TagProfit, String.Empty),
            };
        }

        /// <summary>
        /// Returns a new list copied under the lock, so callers can enumerate it while background
        /// parsing appends to the cached list. An unknown master yields an empty list, not null.
        /// </summary>
        private List<OrdersData> GetSubOrdersForMasterOrder(int masterOrder)
        {
            lock (_locker)
            {
                if (!_mapOfMasterToSubOrders.ContainsKey(masterOrder))
                {
                    log.Info(String.Format(CultureInfo.InvariantCulture, "Master Order {0} not found in Suborder collection", masterOrder));
                    return new List<OrdersData>();
                }
                return new List<OrdersData>(_mapOfMasterToSubOrders[masterOrder]);
            }
        }

        /// <summary>
        /// Appends the sub-orders of this block to the master order's cached list and returns a copy
        /// of that list, which grows block by block until the next block 1 clears it.
        /// </summary>
        private IEnumerable<OrdersData> ParseSubOrdersResponse(String data, int masterOrder)
        {
            if (data == null) throw new ArgumentNullException("data");

            //"subOrders/subOrder1/subSymbol" term used for string concatenation
            var subOrderCount = int.Parse(Director.GetTag(data, Commands.TagSubOrderCount, String.Empty), CultureInfo.InvariantCulture);

            lock (_locker)
            {
                if (!_mapOfMasterToSubOrders.ContainsKey(masterOrder))
                {
                    _mapOfMasterToSubOrders.Add(masterOrder, new List<OrdersData>());
                }

                // Sub-orders are numbered from 1 to subOrderCount. With a count of 2, the tokens
                // are TagSubOrders/TagSubOrder1/ and TagSubOrders/TagSubOrder2/. A count of 0
                // appends nothing, but it still creates the master's entry and returns its current
                // copy.
                for (var i = 1; i <= subOrderCount; i++)
                {
                    _mapOfMasterToSubOrders[masterOrder].Add(GetIndividualOrderData(data, String.Format(CultureInfo.InvariantCulture, "{0}/{1}{2}/", Commands.TagSubOrders, Commands.TagSubOrder, i)));
                }
                return new List<OrdersData>(_mapOfMasterToSubOrders[masterOrder]);
            }
        }

        /// <summary>
        /// Packs the block's arguments into one tuple because the worker takes a single state
        /// object. The worker sets the header to the master order and posts the accumulated list
        /// after parsing this block.
        /// </summary>
        private void UpdateCollectionInBackground(String data, int masterOrder, int currentBlock, int totalBlocks, String uid)
        {
            // kick off background thread to update the collection and update the UI.  Don't want to leave the UI thread too busy handling messages from server
            WaitCallback worker = state =>
            {
                // A state of any other type makes the as-cast yield null, which is logged and ends
                // the worker.
                var tuple = state as Tuple<String, int, int, int, String>;
                if (tuple == null)
                {
                    log.Error("UpdateCollectionInBackground: argument passed to worker thread is null");
                    return;
                }

                log.Info(String.Format(CultureInfo.InvariantCulture, "Processing block {0} of {1} for message uid {2}", tuple.Item3, tuple.Item4, tuple.Item5));
                PostMessageToUI("SetOrderHeader", tuple.Item2);
                PostMessageToUI("ShowSubOrders", ParseSubOrdersResponse(tuple.Item1, tuple.Item2));
            };

            QueueBlock(worker, Tuple.Create(data, masterOrder, currentBlock, totalBlocks, uid));
        }
        #endregion
    }
}
