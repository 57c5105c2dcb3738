/*
 * Wraps native manager pointers in a disposable class and holds a set of delegate fields for
 * pumping events; disposal tears down the native side through one of two calls.
 */
using System;
using System.Runtime.ExceptionServices;

using System.Runtime.InteropServices;
using System.Security;
using System.Data.SqlTypes;

namespace Elviria.MT4Net {
    /// <summary>
    /// One delegate field per pumping notification: most use the generic handler type, while users,
    /// trades and plugins each have their own signature.
    /// </summary>
    public class PumpingDelegates {
        public GenericPumpingHandler StartHandler;
        public GenericPumpingHandler SymbolHandler;
        public GenericPumpingHandler GroupsHandler;
        public GenericPumpingHandler OnlineHandler;
        public GenericPumpingHandler BidaskHandler;
        public GenericPumpingHandler NewsHandler;
        public GenericPumpingHandler NewsBodyHandler;
        public GenericPumpingHandler MailHandler;
        public GenericPumpingHandler RequestsHandler;
        public GenericPumpingHandler ActivationHandler;
        public GenericPumpingHandler MargincallHandler;
        public GenericPumpingHandler StopHandler;
        public GenericPumpingHandler PingHandler;
        public UserPumpingHandler UsersHandler;
        public TradesPumpingHandler TradesHandler;
        public PumpingChangeHandler PluginsHandler;
    }
    
    public partial class MT4Manager : IDisposable {

        #region Protected members
        private unsafe CManager* manager;
        private unsafe PumpingHandler* pumping_handler;
        private unsafe PumpingDelegateHandler* pumping_delegates;
        #endregion Protected members

        #region Public members
        public unsafe CManager* GetNativeManager() { return manager; }
        #endregion Public members

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing) {
            // A call to the public Dispose takes this branch and returns right after
            // DestroyManager, so ReleaseNativeResources runs only when disposing is false.
            if (disposing) {
                DestroyManager();
                return;
            }

            ReleaseNativeResources();
        }

        public void Dispose() {
            Dispose(true);
            // Tells the runtime not to finalize this object, because the explicit path has already
            // torn it down.
            GC.SuppressFinalize(this);
        }

        // ERRORS PROCESSING
        #region error handling

        public String ErrorDescription(RetCode code) {
            // Casts the enum to its integer value and forwards it to the int overload.
            return ErrorDescription((int)code);
        }
        #endregion error handling
    }
}
