/*
 * Fetches the master account's open orders and hands them to the UI in pieces. GetMasterOrders
 * routes a message to this manager's own name, and ReceiveMessageFromDataManager answers it by
 * sending a request that carries Director.MasterLogin. The reply arrives in numbered blocks
 * through ProcessMessage. Block 1 empties _list. Each block before the last is passed to
 * QueueBlock for a pool-thread parse, and the next block is requested. The last block is parsed on
 * the calling thread after WaitForQueuedBlocks. Every parse appends to the shared _list and posts
 * a snapshot as "MasterOrdersDataResponse", so the UI sees the list grow block by block.
 */
#region

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using log4net;
using MultiMAMConfigurationTool.Models;
using MultiMAMConfigurationTool.Utils;
using Microsoft.Windows.Controls;
using Binding = System.Windows.Data.Binding;

#endregion

namespace MultiMAMConfigurationTool
{
  public sealed class MasterOrdersDataManager : WpfBaseManager
  {
    #region Private Fields

    /// <summary>
    /// Orders gathered across all blocks of the current reply. It is emptied when block 1 arrives
    /// or on "ClearCollection", and it is read or written only under _locker.
    /// </summary>
    private readonly List<OrdersData> _list = new List<OrdersData>();
    private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    /// <summary>
    /// The lock is static, so every instance of this manager shares it, even though each instance
    /// has its own _list.
    /// </summary>
    private static readonly object _locker = new object();

    #endregion

    #region Public Methods and Operators

    /// <summary>
    /// Prefix for the target names built below, so ClearSubOrders addresses
    /// "MultiMAMConfigurationTool.SubOrdersDataManager".
    /// </summary>
    public override string Assembly { get { return "MultiMAMConfigurationTool"; } }

    public override string ClassName { get { return "MultiMAMConfigurationTool.MasterOrdersDataManager"; } }

    public override string Name { get { return "MasterOrdersDataManager"; } }

    public void ClearSubOrders()
    {
            Director.SendMessageToDataManager(string.Format(CultureInfo.InvariantCulture, "{0}.SubOrdersDataManager", Assembly),
                                              "ClearCollection", "ClearCollection");
    }

    public void ClearMasterOrders()
    {
        // The target name equals this manager's ClassName. Its "ClearCollection" case below
        // empties _list and posts "ClearMasterOrders" to the UI.
        Director.SendMessageToDataManager(string.Format(CultureInfo.InvariantCulture, "{0}.MasterOrdersDataManager", Assembly),
                                          "ClearCollection", "ClearCollection");
    }

    public void GetMasterOrders()
    {
            // Goes to the same target as ClearMasterOrders; the "GetMasterOrders" case below is
            // what sends the request through Director.Send.
            Director.SendMessageToDataManager(string.Format(CultureInfo.InvariantCulture, "{0}.MasterOrdersDataManager", Assembly),
                                              "GetMasterOrders", "GetMasterOrders");
    }

    /// <summary>
    ///   Requests the sub orders of a master order.
    /// </summary>
    /// <param name = "masterOrder">The master order number.</param>
    public void GetSubOrdersForMasterOrder(int masterOrder)
    {
            // Unlike the other senders, the payload is the master order number itself, not a
            // repeat of the message name.
            Director.SendMessageToDataManager(string.Format("{0}.SubOrdersDataManager", Assembly), "GetSubOrders", masterOrder);
    }
    
    public override void ProcessMessage(string data)
    {
      if (data == null) throw new ArgumentNullException("data");

      // A null command is dropped silently. Any command other than the master-orders response is
      // logged as unknown.
      var command = Director.GetTag(data, Commands.TagCommand, Commands.TagUnknown);
      if (command == null) return;

      switch (command)
      {
          case Commands.CommandGetMasterOrdersResponse:
              var uid = Director.GetTag(data, Commands.UniqueId, string.Empty);
              if (string.IsNullOrEmpty(uid)) { log.Error("Unique id is null or empty for incoming message"); return; }

              // int.Parse throws if the block text is not an integer, so a malformed header ends
              // processing with an exception rather than a log entry.
              var currentBlock = int.Parse(Director.GetTag(data, Commands.TagBlock, string.Empty), CultureInfo.InvariantCulture);
              if (currentBlock == 0) { log.Error(string.Format(CultureInfo.InvariantCulture, "current block for incoming message with unique id {0} is 0", uid)); return; }

              var totalBlocks = int.Parse(Director.GetTag(data, Commands.TagTotalBlocks, string.Empty), CultureInfo.InvariantCulture);
              if (totalBlocks == 0) { log.Error(string.Format(CultureInfo.InvariantCulture, "total blocks for message with unique id {0} is 0", uid)); return; }

              // Block 1 starts a new reply, so orders left from an earlier reply are discarded
              // before anything is added.
              if (currentBlock == 1)
              {
                  lock (_locker)
                    if (_list.Count > 0) _list.Clear();
              }
              // With totalBlocks 3, blocks 1 and 2 take this branch and block 3 takes the else.
              // With totalBlocks 1, the first block is also the last and goes straight to the
              // else, and a negative total lands there too.
              if (totalBlocks > 0 && currentBlock != totalBlocks)
              {
                  UpdateCollectionInBackground(data, currentBlock, totalBlocks, uid);
                  // The login read from this block is sent with the request for the next block
                  // under the same uid.
                  var login = int.Parse(Director.GetTag(data, Commands.TagLogin, string.Empty), CultureInfo.InvariantCulture);
                  GetNextAllocationMessageBlock(uid, login);
              }
              else
              {
                  log.Info(string.Format(CultureInfo.InvariantCulture, "Processing block {0} of {1} for message uid {2}", currentBlock, totalBlocks, uid));
                  // WaitForQueuedBlocks is called before the last block is parsed here, so the
                  // final post, which carries the complete _list, follows the queued earlier
                  // blocks.
                  WaitForQueuedBlocks();
                  PostMessageToUI("MasterOrdersDataResponse", ParseMasterOrdersResponse(data));
              }

              break;

          default:
              log.Error(string.Format(CultureInfo.InvariantCulture, "Unknown Command: {0}", command));
              break;
      }
    }

    public override void ReceiveMessageFromDataManager(string message, object data)
    {
      if (message == null) throw new ArgumentNullException("message");
      // data is not used by either case, yet a null still throws. Any other message name is
      // ignored.
      if (data == null) throw new ArgumentNullException("data");

      switch (message)
      {
        case "GetMasterOrders":
          SendMasterOrdersRequest();
          break;
          case "ClearCollection":
              // Clearing under the lock keeps a pool thread that is parsing a block from adding to
              // the list mid-clear.
              lock (_locker)
                _list.Clear();
              PostMessageToUI("ClearMasterOrders", "ClearMasterOrders");
              break;
      }
    }

    #endregion

    #region Methods

    /// <summary>
    /// The request is the common header for this manager and command, then an element named by
    /// Commands.TagLogin holding Director.MasterLogin, then the common trailer.
    /// </summary>
    private string BuildGetMasterOrdersRequest()
    {
      var stringBuilder = new StringBuilder();
      stringBuilder.Append(CommonMessageHeader(Name, Commands.CommandGetMasterOrdersRequest));
      stringBuilder.Append(string.Format(CultureInfo.InvariantCulture, "<{0}>{1}</{2}>", Commands.TagLogin,
                                         Director.MasterLogin, Commands.TagLogin));
      stringBuilder.Append(CommonMessageTrailer());

      return stringBuilder.ToString();
    }

    /// <summary>
    /// token is the path prefix of one order inside the reply, and every field is read under it
    /// except Login. Login comes from the message-level login tag, so all orders of one reply carry
    /// the same login. All fields stay as raw text.
    /// </summary>
    private OrdersData GetIndividualOrderData(string data, string token)
    {
      if (data == null) throw new ArgumentNullException("data");
      if (token == null) throw new ArgumentNullException("token");

      return new OrdersData
             {
                 Login = Director.GetTag(data, Commands.TagLogin, string.Empty),
                 Order = Director.GetTag(data, token + Commands.TagMasterOrderNumber, string.Empty),
                 Symbol = Director.GetTag(data, token + Commands.TagSymbol, string.Empty),
                 Command = Director.GetTag(data, token + Commands.TagType, string.Empty),
                 Volume = Director.GetTag(data, token + Commands.TagVolume, string.Empty),
                 OpenTime = Director.GetTag(data, token + Commands.TagOpenTime, string.Empty),
                 OpenPrice = Director.GetTag(data, token + Commands.TagOpenPrice, string.Empty),
                 StopLoss = Director.GetTag(data, token + Commands.TagStopLoss, string.Empty),
                 TakeProfit = Director.GetTag(data, token + Commands.TagTakeProfit, string.Empty),
                 Swap = Director.GetTag(data, token + Commands.TagSwap, string.Empty),
                 ClientCommission = Director.GetTag(data, token + Commands.TagCommission, string.Empty),
                 ProfitLoss = Director.GetTag(data, token + Commands.TagProfit, string.Empty)
                 
             };
    }

    private List<OrdersData> ParseMasterOrdersResponse(string data)
    {
      if (data == null) throw new ArgumentNullException("data");

      // A count of 0 adds nothing and posts the list as it stands. Count text that is not an
      // integer makes int.Parse throw.
      var count = int.Parse(Director.GetTag(data, Commands.TagMasterOrderCount, string.Empty), CultureInfo.InvariantCulture);

        // Order y is read under the prefix TagMasterOrders + "/" + TagMasterOrder + y + "/", so y
        // runs from 1 to count. For y = 2 the prefix ends in "2/".
        lock (_locker)
            for (var y = 1; y <= count; y++)
                _list.Add(GetIndividualOrderData(data, string.Format(CultureInfo.InvariantCulture, "{0}/{1}{2}/", Commands.TagMasterOrders,
                                                                     Commands.TagMasterOrder, y)));

        // Returns a copy taken under the lock; each post carries every order gathered so far for
        // the current reply.
        lock (_locker)
            return new List<OrdersData>(_list);
    }

    private void SendMasterOrdersRequest()
    {
      Director.Send(BuildGetMasterOrdersRequest());
    }

      /// <summary>
      /// The four values are packed into one Tuple because a WaitCallback takes a single state
      /// object. The callback unpacks it, logs the block position, then parses and posts just as
      /// the last block does.
      /// </summary>
      private void UpdateCollectionInBackground(string data, int currentBlock, int totalBlocks, string uid)
      {
          WaitCallback callback = state =>
          {
              var args = state as Tuple<string, int, int, string> ;
              // A state that is not this Tuple type is logged, and the block is skipped.
              if (args == null) 
              { log.Error("UpdateCollectionInBackground: argument passed to worker thread is null"); return; }
              log.Info(string.Format(CultureInfo.InvariantCulture, "Processing block {0} of {1} for message uid {2}", args.Item2, args.Item3, args.Item4));
              PostMessageToUI("MasterOrdersDataResponse", ParseMasterOrdersResponse(args.Item1));
          };
          QueueBlock(callback, Tuple.Create(data, currentBlock, totalBlocks, uid));
      }
    #endregion
  }
}
