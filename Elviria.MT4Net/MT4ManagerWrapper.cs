/*
 * Connects two MT4Manager instances to one server from a worker thread and prints a label for each
 * pumping notification. ThreadProc logs in the second manager, then the third, and registers a
 * PumpingWorker on the second only. It then waits while that connection stays up. The third
 * manager gets no handler and is used only by the ping callback, which prints the server time from
 * both connections. When the pumping connection drops, the outer loop connects and logs in again.
 */
using System;
using Elviria.MT4Net;

class PumpingWorker : IPumpingHandler
{

    MT4Manager m_manager;
    /// <summary>
    /// Logged-in connection with no handler registered. It is read only in OnPumpingPing, next to
    /// m_manager.
    /// </summary>
    MT4Manager m_non_pumping_manager;

    public PumpingWorker(MT4Manager manager, MT4Manager non_pumping)
    {
        m_manager = manager;
        m_non_pumping_manager = non_pumping;
    }

    public virtual void OnPumpingStart()
    {
        Console.WriteLine("START");
    }

    public virtual void OnPumpingUpdateSymbols()
    {
        Console.WriteLine("SYMBOL");
    }

    public virtual void OnPumpingUpdateGroups()
    {
        Console.WriteLine("GROUPS");
    }

    public virtual void OnPumpingUpdateUsers(UserRecord record)
    {
        Console.WriteLine("USERS");
    }

    public virtual void OnPumpingUpdateOnline()
    {
        Console.WriteLine("ONLINE");
    }

    /// <summary>
    /// Bid/ask updates print nothing, unlike every other callback in this class.
    /// </summary>
    public virtual void OnPumpingUpdateBidask()
    {
    }

    public virtual void OnPumpingUpdateNews()
    {
        Console.WriteLine("NEWS");
    }

    public virtual void OnPumpingUpdateNewsBody()
    {
        Console.WriteLine("NEWS BODY");
    }

    public virtual void OnPumpingUpdateMail()
    {
        Console.WriteLine("MAIL");
    }

    public virtual void OnPumpingUpdateTrades(TradeRecord record, TransactionType type)
    {
        Console.WriteLine("TRADES");
    }

    public virtual void OnPumpingUpdateRequests()
    {
        Console.WriteLine("REQUESTS");
    }

    public virtual void OnPumpingUpdatePlugins()
    {
        Console.WriteLine("PLUGINS");
    }

    public virtual void OnPumpingUpdateActivation()
    {
        Console.WriteLine("ACTIVATION");
    }

    public virtual void OnPumpingUpdateMargincall()
    {
        Console.WriteLine("MARGINCALL");
    }

    public virtual void OnPumpingStop()
    {
        Console.WriteLine("STOP");
    }

    public virtual void OnPumpingPing()
    {
        // ThreadProc registers this handler only after the third manager has logged in, so both
        // ServerTime calls go to connected managers.
        DateTime time = m_manager.ServerTime();
        Console.WriteLine("PING time is: "+ time);
        DateTime non_pumping_time = m_non_pumping_manager.ServerTime();
        Console.WriteLine("Non-Pumping PING time is: " + non_pumping_time);
    }
}


class CheckerThread2
{
    public CheckerThread2()
    {

    }
}

class CheckerThread
{
    public static void ThreadProc()
    {
        Console.WriteLine("Starting a work");

        MT4Manager second_manager = new MT4Manager();
        MT4Manager third_manager = new MT4Manager();



        Elviria.MT4Net.IPumpingHandler handler = new PumpingWorker(second_manager, third_manager);



        // Each pass runs Connect and Login on both managers again. A false Connect, on the first
        // pass or after a drop, leaves the loop and prints the final "Connect Failed".
        while (second_manager.Connect("10.168.1.4:1443"))
        {
            Console.WriteLine("Connect OK");

            if (second_manager.Login(1, "PASSWORD_PLACEHOLDER"))
            {
                Console.WriteLine("Logged in OK");

                if (third_manager.Connect("10.168.1.4:1443"))
                {
                    Console.WriteLine("Connect OK");

                    if (third_manager.Login(1, "PASSWORD_PLACEHOLDER"))
                    {
                        Console.WriteLine("Logged in OK");

                        // The same handler object is registered again on every reconnect pass.
                        second_manager.RegisterPumpingHandler(handler);

                        // Spins on this thread until Connected turns false, then returns to the
                        // outer Connect.
                        while (second_manager.Connected)
                        {
                        }
                        Console.WriteLine("Breaking to reconnect");
                    }
                    else
                    {
                        Console.WriteLine("Login Failed");
                        return;
                    }
                }
                else
                {
                    Console.WriteLine("Connect Failed");
                    return;
                }
            }
            else
            {
                Console.WriteLine("Login Failed");
                return;
            }
        }

        Console.WriteLine("Connect Failed");
    }
}
