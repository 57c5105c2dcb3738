using System;
using System.Runtime.InteropServices;

namespace Elviria.MT4Net {
    /// <summary>
    /// The session calls of MT4Manager, each made through the native manager interface.
    /// </summary>
    public partial class MT4Manager {
        /// <summary>
        /// One callback for every session, kept in a static field so the delegate handed to the
        /// native side is never collected.
        /// </summary>
        private static readonly unsafe MT4.PumpFuncEx s_pumping_callback = WrapperGlobals.PumpingCallback;

        /// <summary>
        /// Creates the native manager and its interface. Nothing goes to the network until Connect.
        /// </summary>
        public unsafe MT4Manager() {
            manager = (CManager*)MT4.NativeHeap.Alloc(sizeof(CManager), false);
            manager->manager = MT4.CManagerInterface.Create();
        }

        ~MT4Manager() {
            Dispose(false);
        }

        private unsafe MT4.CManagerInterface* Interface {
            get {
                if (manager == null || !WrapperGlobals.HasManagerInterface(manager))
                    throw new ObjectDisposedException("MT4Manager");
                return WrapperGlobals.GetManagerInterface(manager);
            }
        }

        public unsafe String ErrorDescription(int code) {
            return Interface->ErrorDescription(code);
        }

        public unsafe void DestroyManager() {
            if (manager != null && WrapperGlobals.HasManagerInterface(manager))
                Interface->Disconnect();
            ReleaseNativeResources();
        }

        /// <summary>
        /// Frees the interface, the manager and the pumping handle; safe to call more than once.
        /// </summary>
        public unsafe void ReleaseNativeResources() {
            if (pumping_handler != null) {
                GCHandle.FromIntPtr(pumping_handler->handle).Free();
                NativeHelpers.Delete(pumping_handler);
                pumping_handler = null;
            }
            if (manager == null)
                return;
            if (WrapperGlobals.HasManagerInterface(manager)) {
                MT4.CManagerInterface* iface = WrapperGlobals.GetManagerInterface(manager);
                iface->Release();
                NativeHelpers.Delete(iface);
            }
            NativeHelpers.Delete(manager);
            manager = null;
        }

        /// <summary>
        /// server is "host:port".
        /// </summary>
        public unsafe bool Connect(String server) {
            return Interface->Connect(server) == (int)RetCode.RET_OK;
        }

        public unsafe bool Login(int login, String password) {
            return Interface->Login(login, password) == (int)RetCode.RET_OK;
        }

        /// <summary>
        /// Returns the server's RetCode: RET_OK while the session is connected.
        /// </summary>
        public unsafe RetCode Ping() {
            return (RetCode)Interface->Ping();
        }

        public unsafe DateTime ServerTime() {
            return NativeHelpers.ToDateTime(Interface->ServerTime());
        }

        public unsafe bool Connected {
            get { return Interface->IsConnected() != 0; }
        }

        public unsafe bool WorkingDirectory(String path) {
            return Interface->WorkingDirectory(path) == (int)RetCode.RET_OK;
        }

        /// <summary>
        /// Switches the session to pumping mode; the handler then gets every notification through
        /// WrapperGlobals.PumpingCallback. A handler registered before is replaced.
        /// </summary>
        public unsafe bool RegisterPumpingHandler(IPumpingHandler handler) {
            if (pumping_handler == null)
                pumping_handler = (PumpingHandler*)MT4.NativeHeap.Alloc(sizeof(PumpingHandler), false);
            else
                GCHandle.FromIntPtr(pumping_handler->handle).Free();
            pumping_handler->handle = GCHandle.ToIntPtr(GCHandle.Alloc(handler));
            return Interface->PumpingSwitchEx(s_pumping_callback, 0, pumping_handler) == (int)RetCode.RET_OK;
        }

        public unsafe ConGroupArray GroupsGet() {
            int total = 0;
            MT4.ConGroup* groups = Interface->GroupsRequest(&total);
            return new ConGroupArray(groups, total);
        }

        public unsafe MarginLevelArray LoadGroupMargin(String group) {
            int total = 0;
            MT4.MarginLevel* levels = Interface->MarginLevelRequest(group, &total);
            return new MarginLevelArray(levels, total);
        }

        internal unsafe String ExternalCommand(String command) {
            return Interface->ExternalCommand(command);
        }

        internal unsafe TradeRecordArray ClosedTrades(String group, int login, int from, int to, bool byOpenTime) {
            int total = 0;
            MT4.TradeRecord* trades = Interface->TradesClosedRequest(group, login, from, to, byOpenTime, &total);
            return new TradeRecordArray(trades, total);
        }
    }

    public static partial class MT4ManagerExtensions {
        /// <summary>
        /// Sends a command to the server's extension and returns its reply, or null when the session
        /// is not logged in or the server does not answer.
        /// </summary>
        public static String GenericExternalStringCommand(this MT4Manager manager, String command) {
            return manager.ExternalCommand(command);
        }

        /// <summary>
        /// The closed trades of a login (0: every login) of the group in the period that ends at the
        /// server time and reaches back by days, hours, minutes and seconds; byOpenTime selects
        /// trades by their open time instead of their close time.
        /// </summary>
        public static TradeRecordArray LoadClosedTradeTime(this MT4Manager manager, String group, int login, int days, int hours, int minutes, int seconds, bool byOpenTime) {
            int to = NativeHelpers.ToTime32(manager.ServerTime());
            int from = to - (((days * 24 + hours) * 60 + minutes) * 60 + seconds);
            return manager.ClosedTrades(group, login, from, to, byOpenTime);
        }
    }
}
