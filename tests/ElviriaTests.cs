/*
 * Exercises the MT4 manager wrapper layer against raw unmanaged memory and a loopback server. It
 * covers session connect, login and external commands, group and closed-trade loading, record
 * wrappers that read and write fields at fixed byte offsets, time and IP conversions, symbol
 * currency derivation, and dispatch of pumping callbacks to a handler object or a delegate set.
 * Records are built by zero-filling unmanaged blocks with NewRecord and writing NUL-terminated
 * ASCII at chosen offsets with PutText, then wrapped and checked against direct pointer reads.
 * Pumping tests pass a GCHandle to the receiver as the callback parameter and free it afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Elviria.MT4Net;
using Xunit;

namespace MultiMAMConfigurationTool.Tests
{
    public unsafe class ElviriaTests
    {
        /// <summary>
        /// Allocates size bytes with AllocHGlobal and zeroes them, so any field the test does not
        /// set reads as zero and any string as empty.
        /// </summary>
        private static byte* NewRecord(int size)
        {
            var p = (byte*)Marshal.AllocHGlobal(size);
            new Span<byte>(p, size).Clear();
            return p;
        }

        /// <summary>
        /// Writes text as ASCII with a trailing NUL so the wrapper's string readers stop at its
        /// end; the caller must leave room for the text length plus one byte.
        /// </summary>
        private static void PutText(byte* at, string text)
        {
            var bytes = Encoding.ASCII.GetBytes(text + "\0");
            bytes.CopyTo(new Span<byte>(at, bytes.Length));
        }

        [Fact]
        public void SessionConnectsLogsInAndRoundTripsAnExternalCommand()
        {
            using (var server = new Listener())
            using (var manager = new MT4Manager())
            {
                // The same reply answers every frame for the whole session, and the external
                // command below expects it back verbatim.
                server.Reply = frame => "<St><Cmd>MLOGIN_RESP</Cmd><Res>true</Res></St>";
                Assert.True(manager.Connect(server.Address));
                Assert.True(manager.Login(5, "pw"));

                var reply = manager.GenericExternalStringCommand("<St><Cmd>MLOGIN_REQ</Cmd></St>");
                // The command goes out as W, then the XML, then a newline, which is where Listener
                // stops reading a frame.
                Assert.Equal("W<St><Cmd>MLOGIN_REQ</Cmd></St>\n", server.NextFrame());
                Assert.Equal("<St><Cmd>MLOGIN_RESP</Cmd><Res>true</Res></St>", reply);
            }
        }

        [Fact]
        public void SecMarginsIndexerBoundAndClosedTradesByCloseTime()
        {
            using (var server = new Listener())
            using (var manager = new MT4Manager())
            {
                Assert.True(manager.Connect(server.Address));
                Assert.True(manager.Login(5, "pw"));

                // groups[2] lies past the returned count, so the indexer throws instead of reading
                // past the block; elements and their SecMargins are disposed before the array
                // itself.
                var groups = manager.GroupsGet();
                Assert.Equal("EURUSD", groups[0].SecMargins[0].Symbol);
                groups[0].SecMargins.Dispose();
                groups[0].Dispose();
                Assert.Throws<IndexOutOfRangeException>(() => groups[2]);

                // The extension is called in static form here; the same arguments with a trailing
                // true on the instance form return no trades.
                var lastDay = MT4ManagerExtensions.LoadClosedTradeTime(manager, "demoforex", 1001, 1, 0, 0, 0);
                Assert.Equal(new[] { 501 }, lastDay.Select(t => t.Order));
                Assert.Empty(manager.LoadClosedTradeTime("demoforex", 1001, 1, 0, 0, 0, true));
                groups.Dispose();
                lastDay.Dispose();
            }
        }

        [Fact]
        public void RecordWrappersReadAndWriteTheirFieldsInPlace()
        {
            // Name, Comment and Email are placed at these offsets for the wrapper to read, and
            // Login at 0 and Balance at 696 are read back through raw pointers, so the setters
            // must write in place.
            var user = NewRecord(1060);
            PutText(user + 108, "Jane Client");
            PutText(user + 556, "vip");
            PutText(user + 508, "jane@example.com");
            var u = new UserRecord((MT4.UserRecord*)user, false);
            u.Login = 42;
            u.Balance = 1234.5;
            Assert.Equal(42, *(int*)user);
            Assert.Equal(1234.5, *(double*)(user + 696));
            Assert.Equal("Jane Client", u.Name);
            Assert.Equal("vip", u.Comment);
            Assert.Equal("jane@example.com", u.Email);

            var trans = NewRecord(96);
            PutText(trans + 12, "GBPUSD");
            PutText(trans + 56, "hedge");
            // TradeTransInfo takes only the pointer; in this 96-byte block Price is checked at
            // byte 28, and Symbol and Comment are read from bytes 12 and 56.
            var t = new TradeTransInfo((MT4.TradeTransInfo*)trans);
            t.Price = 1.25;
            Assert.Equal(1.25, *(double*)(trans + 28));
            Assert.Equal("GBPUSD", t.Symbol);
            Assert.Equal("hedge", t.Comment);

            // Two 204-byte trade records lie end to end: the second starts at byte 204, so its
            // order goes at 204 and its comment at 204 + 148 = 352, and the array indexer must
            // step by 204.
            var trades = (byte*)MT4.NativeHeap.Alloc(204 * 2, true);
            *(int*)(trades + 204) = 77;
            PutText(trades + 204 + 148, "second");
            var array = new TradeRecordArray((MT4.TradeRecord*)trades, 2);
            // Enumeration yields 0 for the first record, which the test never writes, and 77 for
            // the second.
            Assert.Equal(new[] { 0, 77 }, array.Select(r => r.Order));
            Assert.Equal("second", array[1].Comment);
            // Both -1 and the count itself are out of range; the valid indexes are 0 and 1.
            Assert.Throws<IndexOutOfRangeException>(() => array[-1]);
            Assert.Throws<IndexOutOfRangeException>(() => array[2]);

            // Wrappers over memory they do not own free nothing; the array frees its block.
            u.Dispose();
            array[1].Dispose();
            // Order still reads 77 after the element's Dispose, so the element did not free the
            // block it shares with the array.
            Assert.Equal(77, array[1].Order);
            array.Dispose();
        }

        [Fact]
        public void TimeConversionsUseSecondsSince1970()
        {
            // Worked value: 2020-01-01 00:00:00 is 1577836800 seconds after 1970-01-01. Adding one
            // day (86400) and 3:04:05 (11045) gives 1577934245, which is stored as an int at byte
            // 32, and the getter must return the same DateTime.
            var when = new DateTime(2020, 1, 2, 3, 4, 5);
            var trade = NewRecord(204);
            var t = new TradeRecord((MT4.TradeRecord*)trade, false);
            t.OpenTime = when;
            Assert.Equal(1577934245, *(int*)(trade + 32));
            Assert.Equal(when, t.OpenTime);
        }

        [Fact]
        public void ProfitAndBaseCurrencyFollowTheProfitMode()
        {
            // The record is zeroed, so ProfitMode starts at 0. In that mode the test expects the
            // profit currency from characters 3 to 5 of the symbol name and the base currency from
            // its first three, so the trailing m is ignored.
            var symbol = (MT4.ConSymbol*)NewRecord(1936);
            PutText((byte*)symbol->symbol, "EURUSDm");
            PutText((byte*)symbol->currency, "JPY");
            var s = new ConSymbol(symbol);
            Assert.Equal("USD", s.ProfitCurrency());
            Assert.Equal("EUR", s.BaseCurrency());
            // With mode 1, both currencies come from the currency field instead, giving JPY for
            // each.
            s.ProfitMode = (ProfitCalculationMode)1;
            Assert.Equal("JPY", s.ProfitCurrency());
            Assert.Equal("JPY", s.BaseCurrency());
        }

        [Fact]
        public void MT4UtilFormatsIpsInBothByteOrders()
        {
            // 0x04030201 holds bytes 04 03 02 01 from high to low. The standard form prints the
            // high byte first and the non-standard form the low byte first, while 7 sits wholly in
            // the low byte and gives 0.0.0.7.
            Assert.Equal("4.3.2.1", MT4Util.MT4IPToUrlStandard(0x04030201));
            Assert.Equal("1.2.3.4", MT4Util.MT4IPToUrlNonStandard(0x04030201));
            Assert.Equal("0.0.0.7", MT4Util.MT4IPToUrlStandard(7));
        }

        /// <summary>
        /// Records each callback as a string, adding the user's login or the trade's order and
        /// transaction type, so the whole call sequence can be compared at once.
        /// </summary>
        private sealed class Recorder : IPumpingHandler
        {
            public readonly List<string> Calls = new List<string>();
            public void OnPumpingStart() => Calls.Add("Start");
            public void OnPumpingUpdateSymbols() => Calls.Add("Symbols");
            public void OnPumpingUpdateGroups() => Calls.Add("Groups");
            public void OnPumpingUpdateUsers(UserRecord user) => Calls.Add("Users:" + (user == null ? "null" : user.Login.ToString()));
            public void OnPumpingUpdateOnline() => Calls.Add("Online");
            public void OnPumpingUpdateBidask() => Calls.Add("Bidask");
            public void OnPumpingUpdateNews() => Calls.Add("News");
            public void OnPumpingUpdateNewsBody() => Calls.Add("NewsBody");
            public void OnPumpingUpdateMail() => Calls.Add("Mail");
            public void OnPumpingUpdateTrades(TradeRecord trade, TransactionType type) => Calls.Add("Trades:" + trade.Order + ":" + (int)type);
            public void OnPumpingUpdateRequests() => Calls.Add("Requests");
            public void OnPumpingUpdatePlugins() => Calls.Add("Plugins");
            public void OnPumpingUpdateActivation() => Calls.Add("Activation");
            public void OnPumpingUpdateMargincall() => Calls.Add("Margincall");
            public void OnPumpingStop() => Calls.Add("Stop");
            public void OnPumpingPing() => Calls.Add("Ping");
        }

        [Fact]
        public void PumpingDispatchReachesTheHandlerForEachCode()
        {
            var recorder = new Recorder();
            // The GCHandle turns the recorder into an IntPtr the callback can resolve, and the
            // address of that IntPtr is what gets passed as the parameter.
            var handle = GCHandle.Alloc(recorder);
            var param = GCHandle.ToIntPtr(handle);
            var trade = NewRecord(204);
            *(int*)trade = 9;
            // Only code 9 gets a trade record, whose order 9 appears in the expected Trades entry
            // with type 1; code 3 gets no user, which the recorder logs as null.
            for (int code = 0; code <= 17; code++)
                WrapperGlobals.PumpingCallback(code, 1, code == 9 ? trade : null, &param);
            // A call with a null parameter pointer must complete without throwing.
            WrapperGlobals.PumpingCallback(0, 0, null, null);
            Assert.Equal(new[] { "Start", "Symbols", "Groups", "Users:null", "Online", "Bidask", "News", "NewsBody", "Mail",
                "Trades:9:1", "Requests", "Plugins", "Activation", "Margincall", "Stop", "Ping", "News" }, recorder.Calls);

            var delegates = new PumpingDelegates();
            var calls = new List<string>();
            delegates.OnlineHandler = () => calls.Add("Online");
            delegates.PluginsHandler = change => calls.Add("Plugins:" + change);
            delegates.TradesHandler = (t, type) => calls.Add("Trades:" + t.Order);
            var dHandle = GCHandle.Alloc(delegates);
            var dParam = GCHandle.ToIntPtr(dHandle);
            // Only three delegates are set, so the other codes must skip their unset delegates
            // without throwing; the plugins delegate is expected to receive 11.
            for (int code = 0; code <= 16; code++)
                WrapperGlobals.PumpingDelegatesCallback(code, 0, code == 9 ? trade : null, &dParam);
            Assert.Equal(new[] { "Online", "Trades:9", "Plugins:11" }, calls);
            // Both handles are freed after dispatch so the recorder and the delegate set can be
            // collected.
            handle.Free();
            dHandle.Free();
        }
    }
}
