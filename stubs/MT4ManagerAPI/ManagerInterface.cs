// Stand-in for the native MT4 manager API (mtmanapi) and the MT4 server behind it: the manager interface that the
// wrapper calls, the native heap its records come from, and a session that reaches the server over TCP. The
// server's external command goes to the address given to Connect in the frame the MAM server reads ("W" + message
// + "\n", the reply read up to the closing </St>); groups, margins and closed trades come from MT4.Data.ServerData.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using MT4.Data;

namespace MT4
{
    public unsafe delegate void PumpFuncEx(int code, int type, void* data, void* param);

    /// <summary>
    /// Native heap. A block is freed only in the form it was allocated in (single record or array);
    /// freeing a pointer into a block, or a block in the other form, fails as it would corrupt a real heap.
    /// </summary>
    public static unsafe class NativeHeap
    {
        private static readonly Dictionary<IntPtr, bool> s_blocks = new Dictionary<IntPtr, bool>();

        public static void* Alloc(int bytes, bool array)
        {
            IntPtr block = Marshal.AllocHGlobal(Math.Max(bytes, 1));
            for (int i = 0; i < bytes; i++)
                ((byte*)block)[i] = 0;
            lock (s_blocks)
                s_blocks.Add(block, array);
            return (void*)block;
        }

        public static void Free(void* ptr, bool array)
        {
            if (ptr == null)
                return;
            lock (s_blocks)
            {
                if (!s_blocks.TryGetValue((IntPtr)ptr, out bool isArray) || isArray != array)
                    throw new InvalidOperationException("Invalid free: not a block of the native heap in that form");
                s_blocks.Remove((IntPtr)ptr);
            }
            Marshal.FreeHGlobal((IntPtr)ptr);
        }
    }

    /// <summary>
    /// The manager interface. The record holds only the number of its session.
    /// </summary>
    public unsafe struct CManagerInterface
    {
        private const int RET_OK = 0, RET_ERROR = 2, RET_INVALID_DATA = 3, RET_NO_CONNECT = 6;
        private const int PUMP_START_PUMPING = 0, PUMP_PING = 15;
        private const int TimeoutMs = 5000;

        private sealed class Session
        {
            public string Host;
            public int Port;
            public bool Connected;
            public bool LoggedIn;
            public string WorkingDirectory;
            public PumpFuncEx Pumping;
            public IntPtr PumpingParam;
        }

        private static readonly Dictionary<int, Session> s_sessions = new Dictionary<int, Session>();
        private static int s_lastSession;

        private int m_session;

        public static CManagerInterface* Create()
        {
            var iface = (CManagerInterface*)NativeHeap.Alloc(sizeof(CManagerInterface), false);
            lock (s_sessions)
            {
                iface->m_session = ++s_lastSession;
                s_sessions.Add(iface->m_session, new Session());
            }
            return iface;
        }

        private Session Current
        {
            get
            {
                lock (s_sessions)
                    return s_sessions[m_session];
            }
        }

        /// <summary>Ends the session; the caller frees the record.</summary>
        public void Release()
        {
            lock (s_sessions)
                s_sessions.Remove(m_session);
        }

        public int WorkingDirectory(string path)
        {
            Current.WorkingDirectory = path;
            return RET_OK;
        }

        public string ErrorDescription(int code)
        {
            switch (code)
            {
                case RET_OK: return "OK";
                case RET_ERROR: return "Common error";
                case RET_INVALID_DATA: return "Invalid data";
                case RET_NO_CONNECT: return "No connection";
                // Only these four codes have a text in this stub, and every other code gives
                // "Unknown error", while the real API also describes its other return codes.
                default: return "Unknown error";
            }
        }

        /// <summary>server is "host:port"; succeeds when a TCP connection to it opens.</summary>
        public int Connect(string server)
        {
            Session s = Current;
            s.Connected = s.LoggedIn = false;
            if (string.IsNullOrEmpty(server))
                return RET_INVALID_DATA;
            string[] parts = server.Split(':');
            if (parts.Length != 2 || !int.TryParse(parts[1], out int port))
                return RET_INVALID_DATA;
            s.Host = parts[0];
            s.Port = port;
            // This stub only checks that a TCP connection opens and then closes it again at once,
            // whereas the real API keeps its connection to the server open for the session.
            using (TcpClient client = Open(s))
                s.Connected = client != null;
            return s.Connected ? RET_OK : RET_NO_CONNECT;
        }

        public int Disconnect()
        {
            Session s = Current;
            s.Connected = s.LoggedIn = false;
            return RET_OK;
        }

        public int IsConnected()
        {
            // The flag is set by Connect and stays set until Disconnect or a failed Ping, unlike
            // the real API, which reports the state of its live connection.
            return Current.Connected ? 1 : 0;
        }

        public int Login(int login, string password)
        {
            Session s = Current;
            if (!s.Connected)
                return RET_NO_CONNECT;
            // Any positive login with a non-empty password is accepted without asking the server,
            // unlike the real API, which checks the credentials on the server.
            s.LoggedIn = login > 0 && !string.IsNullOrEmpty(password);
            return s.LoggedIn ? RET_OK : RET_INVALID_DATA;
        }

        /// <summary>Checks that the server still answers, and tells a pumping session of the ping.</summary>
        public int Ping()
        {
            Session s = Current;
            if (s.Connected)
            {
                using (TcpClient client = Open(s))
                    s.Connected = client != null;
            }
            if (!s.Connected)
                return RET_NO_CONNECT;
            s.Pumping?.Invoke(PUMP_PING, 0, null, (void*)s.PumpingParam);
            return RET_OK;
        }

        public int ServerTime()
        {
            // The time comes from ServerData, not from the server that Connect reached.
            return ServerData.Now();
        }

        public int PumpingSwitchEx(PumpFuncEx callback, int flags, void* param)
        {
            Session s = Current;
            if (!s.LoggedIn)
                return RET_NO_CONNECT;
            s.Pumping = callback;
            s.PumpingParam = (IntPtr)param;
            // This stub calls the callback only once here, on the caller's thread, with the start
            // code, and later only from Ping, whereas the real API delivers the server's updates
            // from a thread of its own.
            callback(PUMP_START_PUMPING, 0, null, param);
            return RET_OK;
        }

        public ConGroup* GroupsRequest(int* total)
        {
            *total = 0;
            if (!Current.LoggedIn)
                return null;
            ServerData.Group[] groups = ServerData.Groups;
            var records = (ConGroup*)NativeHeap.Alloc(sizeof(ConGroup) * groups.Length, true);
            for (int i = 0; i < groups.Length; i++)
            {
                ConGroup* g = records + i;
                Copy(groups[i].Name, g->group, 16);
                Copy(groups[i].Company, g->company, 128);
                Copy(groups[i].Currency, g->currency, 12);
                // Enable, margin call and stop-out levels are the same fixed values for every
                // group here, where the real API returns each group's configured values.
                g->enable = 1;
                g->default_leverage = groups[i].Leverage;
                g->default_deposit = groups[i].Deposit;
                g->margin_call = 100;
                g->margin_stopout = 50;
                ServerData.SymbolMargin[] margins = groups[i].Margins;
                g->secmargins_total = margins.Length;
                var m = (ConGroupMargin*)&g->secmargins;
                for (int j = 0; j < margins.Length; j++, m++)
                {
                    Copy(margins[j].Symbol, m->symbol, 12);
                    m->m_swap_long = margins[j].SwapLong;
                    m->m_swap_short = margins[j].SwapShort;
                    m->m_margin_divider = margins[j].Divider;
                }
            }
            *total = groups.Length;
            return records;
        }

        /// <summary>The margin levels of the accounts of a group.</summary>
        public MarginLevel* MarginLevelRequest(string group, int* total)
        {
            *total = 0;
            if (!Current.LoggedIn)
                return null;
            ServerData.Account[] accounts = ServerData.Accounts.Where(a => a.Group == group).ToArray();
            var records = (MarginLevel*)NativeHeap.Alloc(sizeof(MarginLevel) * accounts.Length, true);
            for (int i = 0; i < accounts.Length; i++)
            {
                MarginLevel* l = records + i;
                l->Login = accounts[i].Login;
                Copy(group, l->group, 16);
                l->Leverage = accounts[i].Leverage;
                l->Balance = accounts[i].Balance;
                l->Equity = accounts[i].Equity;
                l->Margin = accounts[i].Margin;
                l->MarginFree = accounts[i].Equity - accounts[i].Margin;
                l->MarginlevelValue = accounts[i].Margin == 0 ? 0 : accounts[i].Equity / accounts[i].Margin * 100;
            }
            *total = accounts.Length;
            return records;
        }

        /// <summary>
        /// Closed trades of the accounts of a group (login 0: all of them) whose close time, or open
        /// time, lies in from..to.
        /// </summary>
        public TradeRecord* TradesClosedRequest(string group, int login, int from, int to, bool byOpenTime, int* total)
        {
            *total = 0;
            if (!Current.LoggedIn)
                return null;
            var logins = new HashSet<int>(ServerData.Accounts.Where(a => a.Group == group && (login == 0 || a.Login == login)).Select(a => a.Login));
            ServerData.Trade[] trades = ServerData.ClosedTrades
                .Where(t => logins.Contains(t.Login) && (byOpenTime ? t.OpenTime : t.CloseTime) >= from && (byOpenTime ? t.OpenTime : t.CloseTime) <= to)
                .ToArray();
            var records = (TradeRecord*)NativeHeap.Alloc(sizeof(TradeRecord) * trades.Length, true);
            for (int i = 0; i < trades.Length; i++)
            {
                byte* r = (byte*)(records + i);
                *(int*)r = trades[i].Order;
                *(int*)(r + 4) = trades[i].Login;
                Copy(trades[i].Symbol, (sbyte*)(r + 8), 12);
                *(int*)(r + 20) = 5;
                *(int*)(r + 24) = trades[i].Command;
                *(int*)(r + 28) = trades[i].Volume;
                *(int*)(r + 32) = trades[i].OpenTime;
                *(double*)(r + 40) = trades[i].OpenPrice;
                *(int*)(r + 64) = trades[i].CloseTime;
                *(double*)(r + 120) = trades[i].ClosePrice;
                *(double*)(r + 128) = trades[i].Profit;
            }
            *total = trades.Length;
            return records;
        }

        /// <summary>Passes a command to the server's extension; null without a login or an answer.</summary>
        public string ExternalCommand(string data)
        {
            Session s = Current;
            if (!s.LoggedIn || data == null)
                return null;
            using (TcpClient client = Open(s))
            {
                if (client == null)
                    return null;
                try
                {
                    NetworkStream stream = client.GetStream();
                    byte[] frame = Encoding.ASCII.GetBytes("W" + data + "\n");
                    stream.Write(frame, 0, frame.Length);
                    var reply = new StringBuilder();
                    int b;
                    while ((reply.Length < 5 || reply.ToString(reply.Length - 5, 5) != "</St>") && (b = stream.ReadByte()) >= 0)
                        reply.Append((char)b);
                    return reply.Length == 0 ? null : reply.ToString();
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        private static TcpClient Open(Session s)
        {
            var client = new TcpClient { ReceiveTimeout = TimeoutMs, SendTimeout = TimeoutMs };
            try
            {
                if (client.ConnectAsync(s.Host, s.Port).Wait(TimeoutMs))
                    return client;
            }
            catch (Exception)
            {
            }
            client.Dispose();
            return null;
        }

        private static void Copy(string text, sbyte* to, int size)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text ?? string.Empty);
            int n = Math.Min(bytes.Length, size - 1);
            for (int i = 0; i < n; i++)
                to[i] = (sbyte)bytes[i];
            to[n] = 0;
        }
    }
}
