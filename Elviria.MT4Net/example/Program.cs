using System;
using Elviria.MT4Net;

namespace ElviriaExample
{
    /// <summary>
    /// Example of the wrapper: connects to a server, logs in, sends one external command and prints the reply.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 4)
            {
                Console.WriteLine("Usage: ElviriaExample <host:port> <login> <password> <command>");
                return 1;
            }
            using (var manager = new MT4Manager())
            {
                if (!manager.Connect(args[0]) || !manager.Login(int.Parse(args[1]), args[2]))
                {
                    Console.WriteLine("Could not connect or log in to " + args[0]);
                    return 1;
                }
                Console.WriteLine(manager.GenericExternalStringCommand(args[3]) ?? "No reply");
            }
            return 0;
        }
    }
}
