// Stand-in for the MAM server that the Multiple Allocation Manager talks to over TCP. It reads one request per
// connection, framed as TcpSocket sends it ("W" + message + "\n"), and answers with one <St>...</St> whose tags are
// the ones the program's data managers read. Its masters, sub-accounts, master orders and sub orders come from
// MamData.xml beside it; allocation updates are applied in memory. Paged replies are split into small blocks, the
// first sent at once and each next one on GET_NXT_BLK with the same UID.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace MamServer
{
    public static class Program
    {
        private const int AllocationBlockSize = 3;
        private const int OrderBlockSize = 2;

        private static readonly object s_lock = new object();
        private static readonly Dictionary<string, Queue<string>> s_pendingBlocks = new Dictionary<string, Queue<string>>();
        private static XElement s_data;

        public static int Main(string[] args)
        {
            if (args.Length != 1 || !IPEndPoint.TryParse(args[0], out IPEndPoint endPoint) || endPoint.Port == 0)
            {
                Console.WriteLine("Usage: MamServer <ip:port>, e.g. 127.0.0.1:4430");
                return 1;
            }
            s_data = XElement.Load(Path.Combine(AppContext.BaseDirectory, "MamData.xml"));
            var listener = new TcpListener(endPoint);
            listener.Start();
            Console.WriteLine("MAM server stand-in listening on " + endPoint);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                ThreadPool.QueueUserWorkItem(_ => Serve(client));
            }
        }

        private static void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    client.ReceiveTimeout = 5000;
                    NetworkStream stream = client.GetStream();
                    var frame = new StringBuilder();
                    int b;
                    while ((b = stream.ReadByte()) >= 0 && b != '\n')
                        frame.Append((char)b);
                    if (frame.Length == 0)
                        return;
                    string request = frame[0] == 'W' ? frame.ToString(1, frame.Length - 1) : frame.ToString();
                    XElement st = Parse(request);
                    string reply;
                    lock (s_lock)
                        reply = Answer(st);
                    Console.WriteLine("{0} -> {1}", Tag(st, "Cmd"), reply.Length > 160 ? reply.Substring(0, 160) + "..." : reply);
                    byte[] bytes = Encoding.ASCII.GetBytes(reply);
                    stream.Write(bytes, 0, bytes.Length);
                }
                catch (Exception e) when (e is IOException || e is SocketException || e is System.Xml.XmlException)
                {
                    Console.WriteLine("Request dropped: " + e.Message);
                }
            }
        }

        private static XElement Parse(string xml)
        {
            // The program escapes the markup characters in what the user types, so requests are plain XML.
            return XElement.Parse(xml);
        }

        private static string Tag(XElement element, string name)
        {
            return (string)element.Element(name) ?? string.Empty;
        }

        private static string Attr(XElement element, string name)
        {
            return (string)element.Attribute(name) ?? string.Empty;
        }

        private static string Reply(string command, string owner, string uid, string body)
        {
            return "<St><Cmd>" + command + "</Cmd><Own>" + owner + "</Own><UID>" + uid + "</UID>" + body + "</St>";
        }

        private static string Answer(XElement st)
        {
            string command = Tag(st, "Cmd"), owner = Tag(st, "Own"), uid = Tag(st, "UID"), login = Tag(st, "MLog");
            XElement master = s_data.Elements("Master").FirstOrDefault(m => Attr(m, "Login") == login);

            if (command == "GET_NXT_BLK")
            {
                if (!s_pendingBlocks.TryGetValue(uid, out Queue<string> blocks))
                    return Reply("COMMAND_UNKNOWN", owner, uid, "<Res>false</Res><Desc>No blocks left for this UID</Desc>");
                string next = blocks.Dequeue();
                if (blocks.Count == 0)
                    s_pendingBlocks.Remove(uid);
                return next;
            }
            if (command == "MLOGIN_REQ")
            {
                if (master == null)
                    return Reply("MLOGIN_RESP", owner, uid, "<Res>false</Res><Desc>Unknown master account</Desc>");
                if (Attr(master, "Password") != Tag(st, "Pwd"))
                    return Reply("MLOGIN_RESP", owner, uid, "<Res>false</Res><Desc>Invalid Password</Desc>");
                return Reply("MLOGIN_RESP", owner, uid, "<Res>true</Res>");
            }
            if (master == null)
                return Reply(command.Replace("_REQ", "_RESP"), owner, uid, "<Res>false</Res><Desc>Unknown master account</Desc>");

            string loginTag = "<MLog>" + login + "</MLog>";
            switch (command)
            {
                case "GET_MDATA_REQ":
                    int inactive = master.Elements("Sub").Count(s => Attr(s, "Ex") == "1" || Attr(s, "Ex") == "2");
                    int active = master.Elements("Sub").Count() - inactive;
                    return Reply("GET_MDATA_RESP", owner, uid, loginTag + "<UN>" + Attr(master, "Name") + "</UN><DepC>" + Attr(master, "Currency")
                        + "</DepC><CGrp>" + Attr(master, "Group") + "</CGrp><AcC>" + active + "</AcC><InC>" + inactive + "</InC><ARul>"
                        + Attr(master, "AllocationRule") + "</ARul><MBal>" + Attr(master, "Balance") + "</MBal>");

                case "GET_ALLOC_REQ":
                    return Blocks("GET_ALLOC_RESP", owner, uid, loginTag + "<MBal>" + Attr(master, "Balance") + "</MBal>", "ACnt", "Alls", "All",
                        master.Elements("Sub").Select(AllocationFields).ToList(), AllocationBlockSize);

                case "UPD_ALLOC_REQ":
                    foreach (XElement change in st.Element("Alls")?.Elements() ?? Enumerable.Empty<XElement>())
                    {
                        XElement sub = master.Elements("Sub").FirstOrDefault(s => Attr(s, "Login") == Tag(change, "SLog"));
                        if (sub == null)
                            return Reply("UPD_ALLOC_RESP", owner, uid, "<Res>false</Res><Desc>Unknown sub-account " + Tag(change, "SLog") + "</Desc>");
                        foreach (string field in new[] { "Ex", "LF", "BM" })
                        {
                            if (change.Element(field) != null)
                                sub.SetAttributeValue(field, Tag(change, field));
                        }
                    }
                    return Reply("UPD_ALLOC_RESP", owner, uid, "<Res>true</Res>");

                case "GET_MORDERS_REQ":
                    return Blocks("GET_MORDERS_RESP", owner, uid, loginTag, "MOCnt", "MOs", "MO",
                        master.Elements("Order").Select(o => "<MONum>" + Attr(o, "Number") + "</MONum>" + OrderFields(o, o)).ToList(), OrderBlockSize);

                case "GET_SORDERS_REQ":
                    string number = Tag(st, "MO");
                    XElement order = master.Elements("Order").FirstOrDefault(o => Attr(o, "Number") == number);
                    var subOrders = order == null ? new List<string>() : order.Elements("SubOrder")
                        .Select(s => "<SLog>" + Attr(s, "Login") + "</SLog><SONum>" + Attr(s, "Number") + "</SONum>" + OrderFields(order, s)).ToList();
                    return Blocks("GET_SORDERS_RESP", owner, uid, loginTag + "<MO>" + number + "</MO>", "SOCnt", "SOs", "SO", subOrders, OrderBlockSize);

                default:
                    return Reply("COMMAND_UNKNOWN", owner, uid, "<Res>false</Res><Desc>Unknown command " + command + "</Desc>");
            }
        }

        private static string AllocationFields(XElement sub)
        {
            return "<SLog>" + Attr(sub, "Login") + "</SLog><SN>" + Attr(sub, "Name") + "</SN><Grp>" + Attr(sub, "Group") + "</Grp><Lvg>"
                + Attr(sub, "Leverage") + "</Lvg><SBal>" + Attr(sub, "Balance") + "</SBal><Eq>" + Attr(sub, "Equity") + "</Eq><M>"
                + Attr(sub, "Margin") + "</M><FM>" + Attr(sub, "FreeMargin") + "</FM><Ex>" + Attr(sub, "Ex") + "</Ex><sfe>" + Attr(sub, "sfe")
                + "</sfe><LF>" + Attr(sub, "LF") + "</LF><BM>" + Attr(sub, "BM") + "</BM>";
        }

        /// <summary>The order's own fields; a sub order takes symbol, type, open time and prices from its master order.</summary>
        private static string OrderFields(XElement order, XElement own)
        {
            return "<Sym>" + Attr(order, "Symbol") + "</Sym><Typ>" + Attr(order, "Type") + "</Typ><Vol>" + Attr(own, "Volume") + "</Vol><OTme>"
                + Attr(order, "OpenTime") + "</OTme><OPr>" + Attr(order, "OpenPrice") + "</OPr><SL>" + Attr(order, "SL") + "</SL><TP>"
                + Attr(order, "TP") + "</TP><Swp>" + Attr(own, "Swap") + "</Swp><Comm>" + Attr(own, "Commission") + "</Comm><PnL>"
                + Attr(own, "Profit") + "</PnL>";
        }

        /// <summary>
        /// Splits the entries into numbered blocks (entries numbered from 1 in each block), returns the first and
        /// keeps the rest for GET_NXT_BLK under the request's UID.
        /// </summary>
        private static string Blocks(string command, string owner, string uid, string header, string countTag, string listTag, string entryTag,
            List<string> entries, int blockSize)
        {
            int total = Math.Max(1, (entries.Count + blockSize - 1) / blockSize);
            var blocks = new Queue<string>();
            for (int block = 1; block <= total; block++)
            {
                List<string> part = entries.Skip((block - 1) * blockSize).Take(blockSize).ToList();
                var body = new StringBuilder("<BLK>" + block + "</BLK><TOTBLK>" + total + "</TOTBLK>" + header);
                body.Append("<" + countTag + ">" + part.Count + "</" + countTag + "><" + listTag + ">");
                for (int i = 0; i < part.Count; i++)
                    body.Append("<" + entryTag + (i + 1) + ">" + part[i] + "</" + entryTag + (i + 1) + ">");
                body.Append("</" + listTag + ">");
                blocks.Enqueue(Reply(command, owner, uid, body.ToString()));
            }
            string first = blocks.Dequeue();
            if (blocks.Count > 0)
                s_pendingBlocks[uid] = blocks;
            return first;
        }
    }
}
