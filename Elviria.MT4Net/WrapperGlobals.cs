/*
 * Static helpers that connect a native manager API to managed code. Pointer accessors read and
 * write fields at fixed byte offsets in native structs. Two dispatchers turn numeric pumping
 * notification codes into calls, one on a handler object and one on a set of optional delegates.
 * Both dispatchers get their target back from a GCHandle stored at the start of the param block,
 * so whoever registers pumping must allocate that handle and keep it alive while callbacks can
 * still arrive. The remaining routines are console samples that connect, log in and print server
 * data, and main starts a checker thread and waits for a key.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using Elviria.MT4Net;

internal class WrapperGlobals
{
    /// <summary>
    /// Converts to seconds since 1970-01-01 00:00 by plain subtraction, ignoring DateTime.Kind, so
    /// the result matches Unix time only when dt is already UTC. The int cast truncates toward
    /// zero: 1970-01-02 00:00:00.9 gives 86400, and dates before 1970 give negative values.
    /// </summary>
    internal static int ToUnixTime(DateTime dt)
    {
        DateTime t1 = new DateTime(1970, 1, 1);
        TimeSpan ts = dt - t1;
        return (int)ts.TotalSeconds;
    }

    /// <summary>
    /// U1 marshalling returns the bool to native callers as a single byte.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool HasManagerInterface(CManager* manager)
    {
        // The manager interface pointer is stored at byte offset 4 of CManager; zero means no
        // interface was created.
        return *(IntPtr*)((byte*)manager + 4) != IntPtr.Zero;
    }

    internal unsafe static MT4.CManagerInterface* GetManagerInterface(CManager* manager)
    {
        // Reads the same pointer slot at offset 4 and casts it; callers should check
        // HasManagerInterface first, since a zero slot yields a null interface pointer.
        return (MT4.CManagerInterface*)*(IntPtr*)((byte*)manager + 4);
    }

    internal unsafe static MT4.PluginCfg* GetPluginParams(MT4.ConPluginParam* ptr)
    {
        // The plugin config array pointer sits at byte offset 904 of ConPluginParam.
        return (MT4.PluginCfg*)*(IntPtr*)((byte*)ptr + 904);
    }

    internal unsafe static sbyte* GetNewsBody(MT4.NewsTopic* ptr)
    {
        // The news body pointer lives at byte offset 616 of NewsTopic, with its length in the 4
        // bytes after it.
        return (sbyte*)*(IntPtr*)((byte*)ptr + 616);
    }

    /// <summary>
    /// Stores the pointer at offset 616 and the length directly after it, at 616 + sizeof(IntPtr).
    /// The struct keeps only the raw pointer, so the caller's body buffer must stay valid for as
    /// long as the struct is used.
    /// </summary>
    internal unsafe static void SetNewsBody(MT4.NewsTopic* ptr, sbyte* body, int len)
    {
        *(IntPtr*)((byte*)ptr + 616) = (IntPtr)body;
        *(int*)((byte*)ptr + 616 + sizeof(IntPtr)) = len;
    }

    internal unsafe static IPumpingHandler GetPumpingHandler(void* param)
    {
        // The param block starts with a GCHandle value; converting it back gives the
        // handler object that was pinned by handle when pumping was registered.
        IntPtr intPtr = *(IntPtr*)param;
        // The explicit IntPtr-to-GCHandle conversion throws InvalidOperationException when the
        // stored value is zero, so a non-null param whose first slot is empty still fails here.
        GCHandle gCHandle = (GCHandle)intPtr;
        // The cast throws InvalidCastException if the handle targets some other type, so the
        // handle must have been created for an IPumpingHandler.
        return (IPumpingHandler)gCHandle.Target;
    }

    /// <summary>
    /// Does the same handle lookup as GetPumpingHandler but for a delegate holder. The delegate
    /// dispatcher calls it again for every null check and every invocation, re-reading the handle
    /// each time.
    /// </summary>
    internal unsafe static PumpingDelegates GetPumpingDelegates(void* param)
    {
        IntPtr intPtr = *(IntPtr*)param;
        GCHandle gCHandle = (GCHandle)intPtr;
        return (PumpingDelegates)gCHandle.Target;
    }

    /// <summary>
    /// Dispatcher whose signature matches the native notify callback (code, type, data, param). A
    /// null param makes it a no-op, and codes outside 0 to 16 fall through the switch and do
    /// nothing. Only codes 3 and 9 use data, and only code 9 uses type.
    /// </summary>
    internal unsafe static void PumpingCallback(int code, int type, void* data, void* param)
    {
        if (param != null) {
            switch (code)
            {
                case 0:
                    GetPumpingHandler(param).OnPumpingStart();
                break;
                case 1:
                    GetPumpingHandler(param).OnPumpingUpdateSymbols();
                break;
                case 2:
                    GetPumpingHandler(param).OnPumpingUpdateGroups();
                break;
                case 3: {
                    // Data is null-checked so the handler receives null rather than a wrapper
                    // around a null pointer. The wrapper is built directly over the native record,
                    // with false as its second argument.
                    Elviria.MT4Net.UserRecord userRecord = null;
                    if (data != null)
                        userRecord = new Elviria.MT4Net.UserRecord((MT4.UserRecord*)data, false);
                    GetPumpingHandler(param).OnPumpingUpdateUsers(userRecord);
                    break;
                }
                case 4:
                    GetPumpingHandler(param).OnPumpingUpdateOnline();
                break;
                case 5:
                    GetPumpingHandler(param).OnPumpingUpdateBidask();
                break;
                case 6:
                    GetPumpingHandler(param).OnPumpingUpdateNews();
                break;
                case 7:
                    GetPumpingHandler(param).OnPumpingUpdateNewsBody();
                break;
                case 8:
                    GetPumpingHandler(param).OnPumpingUpdateMail();
                break;
                case 9: {
                    Elviria.MT4Net.TradeRecord tradeRecord = null;
                    if (data != null)
                        tradeRecord = new Elviria.MT4Net.TradeRecord((MT4.TradeRecord*)data, false);
                    // Type is passed on as TransactionType by a plain cast, with no range check.
                    GetPumpingHandler(param).OnPumpingUpdateTrades(tradeRecord, (TransactionType)type);
                    break;
                }
                case 10:
                    GetPumpingHandler(param).OnPumpingUpdateRequests();
                break;
                case 11:
                    GetPumpingHandler(param).OnPumpingUpdatePlugins();
                break;
                case 12:
                    GetPumpingHandler(param).OnPumpingUpdateActivation();
                break;
                case 13:
                    GetPumpingHandler(param).OnPumpingUpdateMargincall();
                break;
                case 14:
                    GetPumpingHandler(param).OnPumpingStop();
                break;
                case 15:
                    GetPumpingHandler(param).OnPumpingPing();
                break;
                // Code 16 goes to the same handler method as code 6.
                case 16:
                    GetPumpingHandler(param).OnPumpingUpdateNews();
                break;
            }
        }
    }

    /// <summary>
    /// In this delegate variant every slot is optional, and null slots are skipped, so a caller can
    /// subscribe to only the events it needs. Codes outside 0 to 15 are ignored.
    /// </summary>
    internal unsafe static void PumpingDelegatesCallback(int code, int type, void* data, void* param)
    {
        if (param != null) {
            switch (code)
            {
                case 0:
                    if (GetPumpingDelegates(param).StartHandler != null)
                        GetPumpingDelegates(param).StartHandler();
                break;
                case 1:
                    if (GetPumpingDelegates(param).SymbolHandler != null)
                        GetPumpingDelegates(param).SymbolHandler();
                break;
                case 2:
                    if (GetPumpingDelegates(param).GroupsHandler != null)
                        GetPumpingDelegates(param).GroupsHandler();
                break;
                case 3: {
                    // Checking this first means no record wrapper is built when nothing is
                    // subscribed.
                    if (GetPumpingDelegates(param).UsersHandler == null)
                        break;
                    Elviria.MT4Net.UserRecord userRecord = null;
                    if (data != null)
                        userRecord = new Elviria.MT4Net.UserRecord((MT4.UserRecord*)data, false);
                    GetPumpingDelegates(param).UsersHandler(userRecord);
                    break;
                }
                case 4:
                    if (GetPumpingDelegates(param).OnlineHandler != null)
                        GetPumpingDelegates(param).OnlineHandler();
                break;
                case 5:
                    if (GetPumpingDelegates(param).BidaskHandler != null)
                        GetPumpingDelegates(param).BidaskHandler();
                break;
                case 6:
                    if (GetPumpingDelegates(param).NewsHandler != null)
                        GetPumpingDelegates(param).NewsHandler();
                break;
                case 7:
                    if (GetPumpingDelegates(param).NewsBodyHandler != null)
                        GetPumpingDelegates(param).NewsBodyHandler();
                break;
                case 8:
                    if (GetPumpingDelegates(param).MailHandler != null)
                        GetPumpingDelegates(param).MailHandler();
                break;
                case 9: {
                    if (GetPumpingDelegates(param).TradesHandler == null)
                        break;
                    Elviria.MT4Net.TradeRecord tradeRecord = null;
                    if (data != null)
                        tradeRecord = new Elviria.MT4Net.TradeRecord((MT4.TradeRecord*)data, false);
                    GetPumpingDelegates(param).TradesHandler(tradeRecord, (TransactionType)type);
                    break;
                }
                case 10:
                    if (GetPumpingDelegates(param).RequestsHandler != null)
                        GetPumpingDelegates(param).RequestsHandler();
                break;
                case 11:
                    // PluginsHandler takes an int but always receives the literal 11, not the type
                    // argument.
                    if (GetPumpingDelegates(param).PluginsHandler != null)
                        GetPumpingDelegates(param).PluginsHandler(11);
                break;
                case 12:
                    if (GetPumpingDelegates(param).ActivationHandler != null)
                        GetPumpingDelegates(param).ActivationHandler();
                break;
                case 13:
                    if (GetPumpingDelegates(param).MargincallHandler != null)
                        GetPumpingDelegates(param).MargincallHandler();
                break;
                case 14:
                    if (GetPumpingDelegates(param).StopHandler != null)
                        GetPumpingDelegates(param).StopHandler();
                break;
                case 15:
                    if (GetPumpingDelegates(param).PingHandler != null)
                        GetPumpingDelegates(param).PingHandler();
                break;
            }
        }
    }

    /// <summary>
    /// Sample flow: connect, log in with login 1, then print each group, its security entries, its
    /// margin entries and finally the group count. A failed connect prints nothing, and a failed
    /// login prints a message.
    /// </summary>
    internal static void UseWrapper()
    {
        MT4Manager manager = new MT4Manager();
        if (manager.Connect("10.168.1.4:1443")) {
            if (manager.Login(1, "YOUR_PASSWORD")) {
                Console.WriteLine("Logged in OK");
                // The foreach loops below rely on ConGroupArray and each group's SecGroups and
                // SecMargins being enumerable.
                ConGroupArray groups = manager.GroupsGet();
                foreach (ConGroup group in groups)
                {
                    Console.WriteLine(group);
                    Console.WriteLine("Begin Security Group Info");
                    foreach (GroupSecurity sec in group.SecGroups)
                    {
                        Console.WriteLine(sec);
                    }
                    Console.WriteLine("End Security Group Info\n");
                    foreach (GroupMargin margin in group.SecMargins)
                    {
                        Console.WriteLine(margin);
                    }
                    Console.WriteLine("End Security Group Info\n");
                }
                Console.WriteLine("Got " + groups.Length + " groups");
            }
            else
                Console.WriteLine("Could not login");
        }
    }

    /// <summary>
    /// Writes pluginMode into the first four bytes of the Param block and returns the same pointer,
    /// so the call can be nested inside another expression.
    /// </summary>
    internal unsafe static Param* InitParam(Param* param, int pluginMode)
    {
        *(int*)param = pluginMode;
        return param;
    }

    /// <summary>
    /// Console-only notify callback that prints a label for codes 0 to 15. It never reads type,
    /// data or param, so it works with a null param and needs no GCHandle.
    /// </summary>
    internal unsafe static void PumpingNotify(int code, int type, void* data, void* param)
    {
        switch (code)
        {
            case 0:
            Console.WriteLine("START PUMPING");
            break;
            case 1:
            Console.WriteLine("SYMBOLS");
            break;
            case 2:
            Console.WriteLine("GROUPS");
            break;
            case 3:
            Console.WriteLine("USERS");
            break;
            case 4:
            Console.WriteLine("ONLINE");
            break;
            case 5:
            Console.WriteLine("BIDASK");
            break;
            case 6:
            Console.WriteLine("NEWS");
            break;
            case 7:
            Console.WriteLine("NEWS_BODY");
            break;
            case 8:
            Console.WriteLine("MAIL");
            break;
            case 9:
            Console.WriteLine("TRADES");
            break;
            case 10:
            Console.WriteLine("REQUESTS");
            break;
            case 11:
            Console.WriteLine("PLUGINS");
            break;
            case 12:
            Console.WriteLine("ACTIVATION");
            break;
            case 13:
            Console.WriteLine("MARGINCALL");
            break;
            case 14:
            Console.WriteLine("STOP PUMPING");
            break;
            case 15:
            Console.WriteLine("PING");
            break;
        }
    }

    /// <summary>
    /// Sample that stops at the first failing step and prints which step failed. After login it
    /// loads margin levels for the group "demoforex", then sends an XML-formatted command string
    /// and prints the string returned.
    /// </summary>
    internal static void useManagerCommands()
    {
        Console.WriteLine("Going to run some manager commands");
        MT4Manager manager = new MT4Manager();
        if (!manager.Connect("10.168.1.33:443"))
        {
            Console.WriteLine("Connection failed!");
            return;
        }
        if (!manager.Login(1, "YOUR_PASSWORD"))
        {
            Console.WriteLine("Login failed!");
            return;
        }
        Console.WriteLine("Good to go!");
        // Only the length of the returned array is printed, not its entries.
        MarginLevelArray testmargins = manager.LoadGroupMargin("demoforex");
        Console.WriteLine("Got data: {0}", testmargins.Length);
        string command = "<St><Ver>1</Ver><Cmd>MLOGIN_REQ</Cmd><Own>LogonDataManager</Own><UID>YOUR_UID</UID><MLog>17894</MLog><Pwd>YOUR_PASSWORD</Pwd></St>";
        string response = manager.GenericExternalStringCommand(command);
        Console.WriteLine(response);
    }

    internal static int main(string[] args)
    {
        // A new Thread is a foreground thread by default, so the process keeps running until
        // CheckerThread.ThreadProc returns, even after main has returned.
        new Thread(new ThreadStart(CheckerThread.ThreadProc)).Start();
        // Blocks the calling thread until a key is pressed, after which main returns 0.
        Console.ReadKey();
        return 0;
    }
}
