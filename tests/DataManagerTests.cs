/*
 * Tests the program's data managers against a local Listener. Each test builds a ManagingDirector,
 * creates a manager through it, starts a request, and then checks the frame the listener received
 * and what the manager kept or logged. Requests are expected to be framed as W, then an <St>
 * element that begins with <Ver>1</Ver>, then a newline, with the manager's class name in <Own>
 * and the master login in <MLog>. Each test scripts the replies through server.Reply, a function
 * of the received frame, so a reply can echo the request's UID or MO. Paged replies carry BLK and
 * TOTBLK numbers, and the tests check when a block adds to the manager's list and when it starts
 * the list again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MultiMAMConfigurationTool.Models;
using MultiMAMConfigurationTool.Utils;
using Xunit;

namespace MultiMAMConfigurationTool.Tests
{
    /// <summary>
    /// The data managers as the program creates them, talking to a listener. A reply that reaches
    /// PostMessageToUI throws here, as WPF cannot load; the tests check that and what the manager did before.
    /// </summary>
    public class DataManagerTests
    {
        /// <summary>
        /// Looks the manager up by its class name, so LogonDataManager gives
        /// "MultiMAMConfigurationTool.LogonDataManager", and always passes "Multiple Allocation
        /// Manager" as the first argument. The cast throws if the director returns an object of
        /// another type.
        /// </summary>
        private static T Create<T>(ManagingDirector director) where T : WpfBaseManager =>
            (T)director.CreateDynamicManager("Multiple Allocation Manager", "MultiMAMConfigurationTool." + typeof(T).Name);

        /// <summary>A data manager as after master 1000 logged on to the listener.</summary>
        private static T CreateForMaster<T>(ManagingDirector director, Listener server) where T : WpfBaseManager
        {
            // The address and the login are set on the director, not on the manager, and the tests
            // then expect <MLog>1000</MLog> in every request this manager sends.
            var manager = Create<T>(director);
            director.SetAddressAndPort(server.Address);
            director.MasterLogin = "1000";
            return manager;
        }

        /// <summary>
        /// Returns the text from just after the first &lt;tag&gt; up to the next '&lt;', so
        /// Tag("&lt;St&gt;&lt;UID&gt;ab&lt;/UID&gt;&lt;/St&gt;", "UID") gives "ab". It throws
        /// IndexOutOfRangeException when the tag is absent, and it gives "" when the tag holds a
        /// nested element.
        /// </summary>
        private static string Tag(string frame, string tag) =>
            frame.Split(new[] { "<" + tag + ">" }, StringSplitOptions.None)[1].Split('<')[0];

        /// <summary>
        /// Builds one GET_ALLOC_RESP block for master 1000 with entries All1, All2 and so on. Only
        /// the login, the balance text and Ex vary between entries, while LF and BM are always 1.
        /// ACnt counts the entries in this block only.
        /// </summary>
        private static string Allocations(string uid, int block, int total, params (int login, string balance, int ex)[] subs)
        {
            var sb = new StringBuilder("<St><Cmd>GET_ALLOC_RESP</Cmd><Own>AllocationsDataManager</Own><UID>" + uid + "</UID><BLK>" + block
                + "</BLK><TOTBLK>" + total + "</TOTBLK><MLog>1000</MLog><MBal>100.00</MBal><ACnt>" + subs.Length + "</ACnt><Alls>");
            for (int i = 0; i < subs.Length; i++)
                sb.Append("<All" + (i + 1) + "><SLog>" + subs[i].login + "</SLog><SN>Client</SN><Grp>g</Grp><Lvg>100</Lvg><SBal>" + subs[i].balance
                    + "</SBal><Eq>1</Eq><M>0</M><FM>1</FM><Ex>" + subs[i].ex + "</Ex><sfe>0</sfe><LF>1</LF><BM>1</BM></All" + (i + 1) + ">");
            return sb.Append("</Alls></St>").ToString();
        }

        [Fact]
        public void LogonSendsTheLoginRequestAndPassesTheReplyOn()
        {
            using (var server = new Listener())
            using (var director = TestSupport.NewDirector())
            {
                var logon = Create<LogonDataManager>(director);
                var log = TestSupport.CaptureLog();
                // A true Res is expected to go on to PostMessageToUI, and ReachesPostMessageToUI
                // checks that this happens.
                server.Reply = frame => "<St><Cmd>MLOGIN_RESP</Cmd><Own>LogonDataManager</Own><Res>true</Res></St>";
                // The logon manager is given the address directly, while the managers in the later
                // tests take it from the director.
                TestSupport.ReachesPostMessageToUI(() => logon.LogonToConnection(server.Address, "1000", "secret"));

                var frame = server.NextFrame();
                // The UID lies between the two checked ends, so the test does not fix its value;
                // the rest of the frame must match exactly, including the W prefix and the
                // trailing newline.
                Assert.StartsWith("W<St><Ver>1</Ver><Cmd>MLOGIN_REQ</Cmd><Own>LogonDataManager</Own><UID>", frame);
                Assert.EndsWith("</UID><MLog>1000</MLog><Pwd>secret</Pwd></St>\n", frame);
                // After the logon the director holds the login that was sent.
                Assert.Equal("1000", director.MasterLogin);

                // A reply whose Cmd is not MLOGIN_RESP is only logged as an unknown command, so
                // this call is not wrapped in ReachesPostMessageToUI.
                server.Reply = f => "<St><Cmd>OTHER</Cmd><Own>LogonDataManager</Own></St>";
                logon.LogonToConnection(server.Address, "1000", "a<b>&c");
                // The password's markup characters are escaped in the request: a<b>&c is sent as
                // a&lt;b&gt;&amp;c.
                Assert.EndsWith("<MLog>1000</MLog><Pwd>a&lt;b&gt;&amp;c</Pwd></St>\n", server.NextFrame());
                Assert.Contains("Unknown Command: OTHER", log.Messages());
            }
        }

        [Fact]
        public void AnUnreachableServerRejectsTheLogon()
        {
            using (var director = TestSupport.NewDirector())
            {
                var logon = Create<LogonDataManager>(director);
                var log = TestSupport.CaptureLog();
                logon.LogonToConnection(TestSupport.ClosedAddress(), "1000", "secret");
                // When the address refuses connections, the manager receives a LogonReject with
                // Desc "Incorrect Server". Its Own holds the full class name rather than the short
                // name that replies carry.
                Assert.Contains("ReceiveMessageFromDataManager: message = LogonReject data = <St><Cmd>MLOGIN_RESP</Cmd>"
                    + "<Own>MultiMAMConfigurationTool.LogonDataManager</Own><Res>false</Res><Desc>Incorrect Server</Desc></St>", log.Messages());
            }
        }

        [Fact]
        public void AnEmptyReplyBecomesAFailedLogonForTheLogonManager()
        {
            using (var server = new Listener())
            using (var director = TestSupport.NewDirector())
            {
                // The manager only needs to exist in the director; the test does not call it
                // directly.
                Create<LogonDataManager>(director);
                var log = TestSupport.CaptureLog();
                director.SetAddressAndPort(server.Address);
                // An empty reply has no Own to route by. The test expects the director to turn it
                // into a failed MLOGIN_RESP with Desc "A server error occured" for the logon
                // manager, which then reaches PostMessageToUI.
                server.Reply = frame => "";
                TestSupport.ReachesPostMessageToUI(() => director.Send("<St/>"));
                Assert.Contains("ProcessMessage: data = <St><Cmd>MLOGIN_RESP</Cmd><Own>LogonDataManager</Own><Res>false</Res>"
                    + "<Desc>A server error occured</Desc></St>", log.Messages());
            }
        }

        [Fact]
        public void MasterDataIsRequestedForTheMasterLogin()
        {
            using (var server = new Listener())
            using (var director = TestSupport.NewDirector())
            {
                var main = CreateForMaster<MainWindowDataManager>(director, server);
                main.GetMasterDetails();
                // GET_MDATA_REQ carries nothing after the master login.
                var frame = server.NextFrame();
                Assert.Contains("<Cmd>GET_MDATA_REQ</Cmd><Own>MainWindowDataManager</Own>", frame);
                Assert.EndsWith("<MLog>1000</MLog></St>\n", frame);
            }
        }

        [Fact]
        public void AllocationRepliesAreCollectedByBlockAndUid()
        {
            using (var server = new Listener())
            using (var director = TestSupport.NewDirector())
            {
                var allocations = CreateForMaster<AllocationsDataManager>(director, server);

                // The three subs have balances 100.50, 1000 and 50 with Ex 0, 1 and 2. The
                // expected sum of 150.50 = 100.50 + 50 shows that the Ex 1 sub is left out and the
                // Ex 2 sub still counts.
                server.Reply = f => Allocations(Tag(f, "UID"), 1, 1, (2001, "100.50", 0), (2002, "1000", 1), (2003, "50", 2));
                TestSupport.ReachesPostMessageToUI(() => allocations.GetAllocationDetails());
                Assert.Contains("<Cmd>GET_ALLOC_REQ</Cmd><Own>AllocationsDataManager</Own>", server.NextFrame());
                Assert.Equal(150.50m, allocations.RetrieveSumOfSubAccounts());

                // The last block of a reply adds to what the earlier blocks brought.
                server.Reply = f => Allocations(Tag(f, "UID"), 2, 2, (2004, "1,000.00", 0));
                TestSupport.ReachesPostMessageToUI(() => allocations.GetAllocationDetails());
                // Block 2 of 2 keeps the earlier entries and adds "1,000.00", read as 1000, which
                // gives 150.50 + 1000 = 1150.50.
                Assert.Equal(1150.50m, allocations.RetrieveSumOfSubAccounts());

                // Blocks numbered 0 and replies without a UID are dropped.
                server.Reply = f => Allocations(Tag(f, "UID"), 0, 1, (2005, "1", 0));
                // These calls are not wrapped because a dropped reply is expected never to reach
                // PostMessageToUI.
                allocations.GetAllocationDetails();
                server.Reply = f => Allocations("", 1, 1, (2005, "1", 0));
                allocations.GetAllocationDetails();
                Assert.Equal(1150.50m, allocations.RetrieveSumOfSubAccounts());

                // Block 1 starts a new reply.
                server.Reply = f => Allocations(Tag(f, "UID"), 1, 1, (2005, "7", 0));
                TestSupport.ReachesPostMessageToUI(() => allocations.GetAllocationDetails());
                // Only the new sub's 7 remains, so the earlier entries were cleared rather than
                // added to.
                Assert.Equal(7m, allocations.RetrieveSumOfSubAccounts());

                server.Reply = f => "<St/>";
                allocations.GetNextAllocationMessageBlock("abc", 1000);
                // The frames of the earlier requests in this test were never taken with NextFrame,
                // so the GET_NXT_BLK frame is read as the last one. It reuses the given UID
                // instead of getting a new one.
                var next = server.Frames.Last();
                Assert.Equal("W<St><Ver>1</Ver><Cmd>GET_NXT_BLK</Cmd><Own>AllocationsDataManager</Own><UID>abc</UID><MLog>1000</MLog></St>\n", next);
            }
        }

        [Fact]
        public void ApplySendsOnlyChangedFieldsInPacketsOf25()
        {
            using (var server = new Listener())
            using (var director = TestSupport.NewDirector())
            {
                var allocations = CreateForMaster<AllocationsDataManager>(director, server);
                // Thirty subs, 3001 to 3030, each with balance 10 and Ex 0, arrive in a single
                // block.
                server.Reply = f => Allocations(Tag(f, "UID"), 1, 1, Enumerable.Range(1, 30).Select(i => (3000 + i, "10", 0)).ToArray());
                TestSupport.ReachesPostMessageToUI(() => allocations.GetAllocationDetails());
                // Takes the GET_ALLOC_REQ frame so that Frames then holds only what the updates
                // send.
                server.NextFrame();

                allocations.UpdateAllocationDetails();
                // With nothing changed since the load, an update sends no request at all.
                Assert.Empty(server.Frames);

                // The manager's loaded list is reached by reflection. The edits set LotFactor 5 on
                // 3001 to 3026, Excluded 1 on 3001 and RiskMultiplierFactor 2.5 on 3030, so 27
                // subs change and 3027 to 3029 stay as loaded.
                var list = TestSupport.Field<List<AllocationData>>(allocations, "_list");
                foreach (var item in list.Take(26))
                    item.LotFactor = 5;
                list[0].Excluded = 1;
                list[29].RiskMultiplierFactor = 2.5;
                server.Reply = f => "<St><Cmd>UPD_ALLOC_RESP</Cmd><Own>AllocationsDataManager</Own><Res>true</Res></St>";
                // The 27 changed subs are expected to go out as one packet of 25 and one of 2.
                allocations.UpdateAllocationDetails();

                var first = server.NextFrame();
                var second = server.NextFrame();
                Assert.Contains("<Cmd>UPD_ALLOC_REQ</Cmd>", first);
                // Entries are numbered from All0 in each packet, and only the changed fields are
                // sent: Ex for Excluded, LF for LotFactor and BM for RiskMultiplierFactor. ACnt
                // follows the closing Alls.
                Assert.Contains("</UID><MLog>1000</MLog><Alls><All0><SLog>3001</SLog><Ex>1</Ex><LF>5</LF></All0><All1><SLog>3002</SLog><LF>5</LF></All1>", first);
                Assert.EndsWith("<All24><SLog>3025</SLog><LF>5</LF></All24></Alls><ACnt>25</ACnt></St>\n", first);
                Assert.EndsWith("<Alls><All0><SLog>3026</SLog><LF>5</LF></All0><All1><SLog>3030</SLog><BM>2.5</BM></All1></Alls><ACnt>2</ACnt></St>\n", second);
                // No third frame is expected; the successful UPD_ALLOC_RESP replies lead to no
                // further request.
                Assert.Empty(server.Frames);
            }
        }

        [Fact]
        public void MasterOrdersAreRequestedAndCollectedByBlock()
        {
            using (var server = new Listener())
            using (var director = TestSupport.NewDirector())
            {
                var orders = CreateForMaster<MasterOrdersDataManager>(director, server);
                // Builds one GET_MORDERS_RESP block that echoes the request's UID. Only MONum
                // varies between orders, and every order has PnL 12.5.
                string Reply(string f, int block, int total, params int[] numbers) =>
                    "<St><Cmd>GET_MORDERS_RESP</Cmd><Own>MasterOrdersDataManager</Own><UID>" + Tag(f, "UID") + "</UID><BLK>" + block + "</BLK><TOTBLK>"
                    + total + "</TOTBLK><MLog>1000</MLog><MOCnt>" + numbers.Length + "</MOCnt><MOs>"
                    + string.Concat(numbers.Select((n, i) => "<MO" + (i + 1) + "><MONum>" + n + "</MONum><Sym>EURUSD</Sym><Swp>-1</Swp><Comm>0</Comm><PnL>12.5</PnL></MO" + (i + 1) + ">"))
                    + "</MOs></St>";

                server.Reply = f => Reply(f, 1, 1, 50001, 50002);
                TestSupport.ReachesPostMessageToUI(() => orders.GetMasterOrders());
                var frame = server.NextFrame();
                Assert.Contains("<Cmd>GET_MORDERS_REQ</Cmd><Own>MasterOrdersDataManager</Own><UID>", frame);
                Assert.EndsWith("</UID><MLog>1000</MLog></St>\n", frame);
                var list = TestSupport.Field<List<OrdersData>>(orders, "_list");
                // Each order takes the master login 1000 as its Login, and PnL 12.5 is kept as the
                // text 12.50 with two decimals.
                Assert.Equal(new[] { "50001", "50002" }, list.Select(o => o.Order));
                Assert.Equal("1000", list[0].Login);
                Assert.Equal("12.50", list[0].ProfitLoss);

                // A block 3 of 3 adds its order to the two already held, so the list reaches 3
                // even though block 2 never came.
                server.Reply = f => Reply(f, 3, 3, 50003);
                TestSupport.ReachesPostMessageToUI(() => orders.GetMasterOrders());
                Assert.Equal(3, list.Count);
                // Block 1 of a new reply clears the list before adding to it.
                server.Reply = f => Reply(f, 1, 1, 50004);
                TestSupport.ReachesPostMessageToUI(() => orders.GetMasterOrders());
                Assert.Equal(new[] { "50004" }, list.Select(o => o.Order));
            }
        }

        [Fact]
        public void SubOrdersAreRequestedPerMasterOrderAndCachedForIt()
        {
            using (var server = new Listener())
            using (var director = TestSupport.NewDirector())
            {
                var subOrders = CreateForMaster<SubOrdersDataManager>(director, server);
                // TOTBLK equals BLK, so every reply is the last block of its set, and MO is echoed
                // from the request.
                string Reply(string f, int block, params int[] numbers) =>
                    "<St><Cmd>GET_SORDERS_RESP</Cmd><Own>SubOrdersDataManager</Own><UID>" + Tag(f, "UID") + "</UID><BLK>" + block + "</BLK><TOTBLK>"
                    + block + "</TOTBLK><MLog>1000</MLog><MO>" + Tag(f, "MO") + "</MO><SOCnt>" + numbers.Length + "</SOCnt><SOs>"
                    + string.Concat(numbers.Select((n, i) => "<SO" + (i + 1) + "><SLog>2001</SLog><SONum>" + n + "</SONum><Swp>0</Swp><Comm>0</Comm><PnL>1</PnL></SO" + (i + 1) + ">"))
                    + "</SOs></St>";

                server.Reply = f => Reply(f, 1, 60001, 60002);
                TestSupport.ReachesPostMessageToUI(() => subOrders.SendSuborderRequest(50001));
                // The master order number is sent as <MO> after the login.
                Assert.EndsWith("</UID><MLog>1000</MLog><MO>50001</MO></St>\n", server.NextFrame());
                server.Reply = f => Reply(f, 1, 60003);
                TestSupport.ReachesPostMessageToUI(() => subOrders.SendSuborderRequest(50002));
                // A block 2 reply for order 50002 adds 60004 after 60003 and leaves 50001's list
                // as it was.
                server.Reply = f => Reply(f, 2, 60004);
                TestSupport.ReachesPostMessageToUI(() => subOrders.SendSuborderRequest(50002));

                // The cache keeps one list per master order number, which is reached by
                // reflection.
                var cache = TestSupport.Field<Dictionary<int, List<OrdersData>>>(subOrders, "_mapOfMasterToSubOrders");
                Assert.Equal(new[] { "60001", "60002" }, cache[50001].Select(o => o.Order));
                Assert.Equal(new[] { "60003", "60004" }, cache[50002].Select(o => o.Order));
                Assert.Equal("2001", cache[50001][0].Login);
            }
        }
    }
}
