/*
 * Runs a loopback TCP server on a background thread for tests that need a peer. It binds to port 0
 * so the system picks a free port, hands each received frame to the test thread through a blocking
 * queue, and answers with whatever the current Reply delegate returns. Dispose stops the listener,
 * which makes the pending accept throw and ends the serving thread.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace MultiMAMConfigurationTool.Tests
{
    /// <summary>
    /// A loopback server for the tests: reads one frame per connection up to "\n", records it, and writes back what
    /// Reply returns for it. Connections that send nothing (connect probes) are closed.
    /// </summary>
    internal sealed class Listener : IDisposable
    {
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly Thread _thread;

        public readonly BlockingCollection<string> Frames = new BlockingCollection<string>();

        /// <summary>
        /// The serving thread reads this for each frame, so tests can swap it between sends to
        /// change the next answer.
        /// </summary>
        public Func<string, string> Reply = frame => "<St><Res>true</Res></St>";

        public Listener()
        {
            _listener.Start();
            _thread = new Thread(Serve) { IsBackground = true };
            _thread.Start();
        }

        public string Address => "127.0.0.1:" + Port;

        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        private void Serve()
        {
            try
            {
                while (true)
                {
                    using (var client = _listener.AcceptTcpClient())
                    {
                        // A client that sends nothing, or never ends its line, times out after 500
                        // ms; the IOException is swallowed and whatever was read so far is used.
                        client.ReceiveTimeout = 500;
                        var stream = client.GetStream();
                        var frame = new StringBuilder();
                        try
                        {
                            int b;
                            while ((b = stream.ReadByte()) >= 0)
                            {
                                // Bytes are taken one at a time as chars, so only ASCII frames
                                // come through intact, and the newline is kept in the recorded
                                // frame.
                                frame.Append((char)b);
                                if (b == '\n')
                                    break;
                            }
                        }
                        catch (System.IO.IOException)
                        {
                        }
                        if (frame.Length == 0)
                            continue;
                        Frames.Add(frame.ToString());
                        var reply = Encoding.ASCII.GetBytes(Reply(frame.ToString()));
                        stream.Write(reply, 0, reply.Length);
                    }
                }
            }
            catch (Exception)
            {
                // Stopped.
            }
        }

        public string NextFrame()
        {
            // Waits up to 10 seconds for the next recorded frame and fails the test if none
            // arrives.
            Assert.True(Frames.TryTake(out var frame, 10000), "no frame arrived");
            return frame;
        }

        public void Dispose()
        {
            _listener.Stop();
        }
    }
}
