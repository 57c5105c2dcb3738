using System;
using System.Globalization;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using DotNetLibraries.Logging;

namespace MultiMAMConfigurationTool.Utils
{
    /// <summary>
    ///     TCPSocket class for communication with the MAM Server. This allows us to make customised calls for multi mams.
    /// </summary>
    public sealed class TcpSocket : IDisposable
    {
        /// <summary>
        /// Static, so the client is shared by every TcpSocket instance, and Close on one nulls it
        /// for all.
        /// </summary>
        private static TcpClient _client;

        private EventHandler<SocketEventArgs> _dataReceived;

        private ManagingDirector _director;

        private string _result;
        
        /// <summary>
        ///     Event which will be passed back up to the managing director when data is received.
        /// </summary>
        public event EventHandler<SocketEventArgs> DataReceived
        {
            add { _dataReceived += value; }
            remove { _dataReceived -= value; }
        }

        /// <summary>
        ///     Port on which the telnet connection will be created.
        /// </summary>
        public int Port { get; set; }

        /// <summary>
        ///     IP Address on which the connection will be created.
        /// </summary>
        public string Server { get; set; }
        
        /// <summary>
        ///     Dispose of the tcp stream.
        /// </summary>
        public void Dispose()
        {
            Shutdown();
        }

        /// <summary>
        ///     Initialize the tcp socket with the managing director.
        /// </summary>
        /// <param name="dir">Managing director instance.</param>
        public void Initialize(ManagingDirector dir)
        {
            // The director is needed later to pass logon rejections on when a connection fails.
            if (dir == null)
                throw new ArgumentNullException("dir");

            _director = dir;
        }

        /// <summary>
        ///     Send the message on the socket.
        /// </summary>
        public void Send(string message)
        {
            // Password text is masked before logging; Server and Port are appended afterwards and
            // are not scanned.
            Logger.LogInfo(RemovePasswordFromLogEntry("Send: message = " + message) + " Server = " + Server + " Port = " + Port);

            ConnectAndSend(Server, Port, message);
        }

        /// <summary>
        ///     Set the server and port of the active connection.
        /// </summary>
        /// <param name="address">Combined address of the server wanted for the connection string.</param>
        public void SetAddressAndPort(string address)
        {
            // A null or empty address leaves the previous Server and Port in place.
            if (string.IsNullOrEmpty(address))
                return;

            var data = address.Split(':');

            Server = data[0];
            Port = int.Parse(data[1], CultureInfo.CurrentCulture);
            Logger.LogInfo("SetAddressAndPort: Server = " + Server);
            Logger.LogInfo("SetAddressAndPort: Port = " + Port);
        }

        /// <summary>
        ///     Close the underlying connection of the tcp socket.
        /// </summary>
        public void Shutdown()
        {
            // Closes the connection first, then clears the cached reply and target so a later Send
            // needs a new address.
            Close();

            _result = string.Empty;
            Server = string.Empty;
            Port = 0;
        }

        #region Private functions.

        /// <summary>
        ///     Gracefully close down the connection.
        /// </summary>
        private void Close()
        {
            if (_client == null)
                return;

            // Nulling the field lets ParseTelnet and the Read loop see that the connection is
            // gone.
            _client.Close();
            _client = null;
        }

        private string RemovePasswordFromLogEntry(string data)
        {
            // Only the first tag pair is masked. With tag name T, "a<T>secret</T>b" becomes
            // "a<T>********</T>b"; if the opening tag is missing or the closing tag comes before
            // it, the text is logged unchanged.
            if (data.Contains(Commands.TagPassword))
            {
                var startTag = '<' + Commands.TagPassword + '>';
                var startRemoval = data.IndexOf(startTag);
                var endTag = "</" + Commands.TagPassword + '>';
                var endRemoval = data.IndexOf(endTag);
                if (startRemoval < 0 || endRemoval < startRemoval)
                    return data;
                var beforeSubstring = data.Substring(0, startRemoval);
                // The remainder starts just past the closing tag, so any text after it is kept.
                var afterSubstring = data.Substring(endRemoval + endTag.Length, data.Length - (endRemoval + endTag.Length));

                return beforeSubstring + startTag + "********" + endTag + afterSubstring;
            }

            return data;
        }

        /// <summary>
        ///     Connect the TCP socket up to the IP and port specified and send a message on the created socket.
        /// </summary>
        /// <param name="ip">IP of the Server we are planning to query.</param>
        /// <param name="port">Port on which the server is listening.</param>
        /// <param name="msg">The message to be delivered.</param>
        private void ConnectAndSend(string ip, int port, string msg)
        {
            if (ip == null)
                throw new ArgumentNullException("ip");

            Logger.LogInfo("ConnectAndSend: ip = " + ip + " port = " + port + RemovePasswordFromLogEntry(" msg = " + msg));

            try
            {
                _client = new TcpClient();
                try
                {
                    _client.Connect(ip, port);
                }
                catch (Exception)
                {
                    if (_director != null)
                        Logger.LogError(string.Format(CultureInfo.InvariantCulture, "Could not connect to Server {0}:{1}",
                                                      ip, port));

                    //Connection failed - we must now treat this as if a logon had failed. - Left in this state to allow client to see on the correct mam.
                    RejectLogonRequest();
                    // The rethrown exception is caught by the SocketException or
                    // InvalidOperationException handler below, which resets Server and Port and
                    // returns, so no DataReceived event is raised after a rejected logon.
                    throw;
                }
                if (_client == null)
                {
                    if (_director != null)
                        Logger.LogError(string.Format(CultureInfo.InvariantCulture, "Could not connect to Server {0}:{1}",
                                                      ip, port));

                    //Connection failed - we must now treat this as if a logon had failed. - Responsibility is with the client software.
                    RejectLogonRequest();
                    return;
                }
                // The outgoing frame is "W" followed by the message and a trailing newline, e.g.
                // "abc" is sent as "Wabc\n".
                var sb = new StringBuilder("W");
                sb.Append(msg);

                var toLogMsg = string.Format(CultureInfo.InvariantCulture, "Sending: {0}", sb);
                Logger.LogInfo(RemovePasswordFromLogEntry(toLogMsg));
                sb.Append("\n");

                // Logged after the newline is appended, so this entry shows the exact frame
                // written to the stream.
                Logger.LogInfo(RemovePasswordFromLogEntry("ConnectAndSend: message = " + sb));

                // Translate the passed message into ASCII and store it as a Byte array.
                var data = Encoding.ASCII.GetBytes(sb.ToString().Replace("\0xFF", "\0xFF\0xFF"));
                // One connection per message: connect, write, read the reply, then close.
                _client.GetStream().Write(data, 0, data.Length);

                _result = Read();

                Logger.LogInfo("ConnectAndSend: _result = " + _result);


                Close();
            }
            catch (ArgumentNullException e)
            {
                var msgToLog = string.Format(CultureInfo.InvariantCulture, "ArgumentNullException: {0}", e.Message);
                if (_director != null)
                    Logger.LogError(msgToLog);
                Port = 0;
                Server = string.Empty;
                Close();
                return;
            }
            catch (System.IO.IOException e)
            {
                var msgToLog = string.Format(CultureInfo.InvariantCulture, "IOException: {0}", e.Message);
                if (_director != null)
                    Logger.LogError(msgToLog);
                Port = 0;
                Server = string.Empty;
                Close();
                return;
            }
            catch (InvalidOperationException e)
            {
                var msgToLog = string.Format(CultureInfo.InvariantCulture, "InvalidOperationException: {0}", e.Message);
                if (_director != null)
                    Logger.LogError(msgToLog);
                Port = 0;
                Server = string.Empty;
                Close();
                return;
            }
            catch (SocketException e)
            {
                var msgToLog = string.Format(CultureInfo.InvariantCulture, "SocketException: {0}", e.Message);
                if (_director != null)
                    Logger.LogError(msgToLog);
                Port = 0;
                Server = string.Empty;
                Close();
                return;
            }

            // Reached only when connect, write and read all succeeded; every failure path above
            // clears Server and Port instead.
            Server = ip;
            Logger.LogInfo("ConnectAndSend: Server = " + Server);
            Port = port;
            Logger.LogInfo("ConnectAndSend: Port = " + Port);
            // An empty reply is replaced with a stock failed-logon response, so listeners always
            // receive some reply once the send itself succeeded.
            if (_result.Length == 0)
            {
                if (_director != null)
                    Logger.LogInfo("Nothing received on socket");

                _result =
                    "<St><Cmd>MLOGIN_RESP</Cmd><Own>LogonDataManager</Own><Res>false</Res><Desc>A server error occured</Desc></St>";

                Logger.LogInfo("ConnectAndSend: Using QuickFix");

                // Raising the event requires at least one subscriber to DataReceived.
                _dataReceived(this, new SocketEventArgs(_result));
                return;
            }

            _dataReceived(this, new SocketEventArgs(_result));
        }

        /// <summary>
        ///     Parse the telnet input for connection verification.
        /// </summary>
        /// <param name="sb">String builder to be filled on parse.</param>
        /// <returns>True once the closing start tag has been received, otherwise false.</returns>
        private bool ParseTelnet(StringBuilder sb)
        {
            if (_client == null)
                return false;

            Logger.LogInfo("ParseTelnet: sb = " + sb);

            // Drains only bytes already buffered, then returns false so Read can sleep and poll
            // again; the closing tag can arrive over several calls because the same builder is
            // passed back in.
            while (_client.Available > 0)
            {
                if (!_client.Connected)
                    return false;

                var stream = _client.GetStream();
                if (!stream.DataAvailable)
                    return false;

                try
                {
                    var input = stream.ReadByte();
                    switch (input)
                    {
                        // ReadByte returns -1 at end of stream; nothing is appended and the loop
                        // carries on while Available is positive.
                        case -1:
                            Logger.LogInfo("ParseTelnet: input = -1");

                            break;
                        default:
                            sb.Append((char)input);

                            // The whole buffer is searched after each byte, so the reply ends
                            // exactly at the first closing tag of Commands.TagStart and any bytes
                            // after it stay unread.
                            if (sb.ToString()
                                      .Contains(
                                          string.Format(CultureInfo.InvariantCulture, "</{0}>", Commands.TagStart)))
                            {
                                Logger.LogInfo("ParseTelnet: sb = " + sb);
                                return true;
                            }
                            break;
                    }
                }
                catch (System.IO.IOException e)
                {
                    var msgToLog = string.Format(CultureInfo.InvariantCulture, "IOException: {0}", e.Message);
                    if (_director != null)
                        Logger.LogError(msgToLog);
                    throw;
                }
            }

            return false;
        }

        /// <summary>
        ///     Read from the connected socket.
        /// </summary>
        /// <returns>String data from the server that we are connected to.</returns>
        private string Read()
        {
            // Returns null, not an empty string, when the client is not connected.
            if (!_client.Connected)
                return null;

            var sb = new StringBuilder();

            var timeoutCounter = 0;

            do
            {
                if (ParseTelnet(sb))
                    break;

                Thread.Sleep(50);
                timeoutCounter++;
            } while (_client != null && (_client.Available > 0 || (_client.Available == 0 && timeoutCounter < 40)));

            Logger.LogInfo("Read(): sb = " + sb);

            // Always returns a non-null string from here, empty when nothing arrived.
            if (sb.ToString().Length != 0)
                return sb.ToString();

            return string.Empty;
        }

        /// <summary>
        ///     If we cannot connect to the host, we must send the following response to the client application.
        /// </summary>
        private void RejectLogonRequest()
        {
            // The rejection is built in the same tag format as server replies, so the logon
            // handler can treat it like a normal failed-logon response.
            var sb =
                new StringBuilder(string.Format(CultureInfo.InvariantCulture, "<{0}><{1}>", Commands.TagStart,
                                                Commands.TagCommand));
            sb.Append(Commands.CommandCheckMasterLoginResponse);
            sb.Append(string.Format(CultureInfo.InvariantCulture, "</{0}><{1}>", Commands.TagCommand, Commands.TagOwner));
            sb.Append("MultiMAMConfigurationTool.LogonDataManager");
            sb.Append(string.Format(CultureInfo.InvariantCulture, "</{0}><{1}>", Commands.TagOwner, Commands.TagResult));
            sb.Append("false");
            sb.Append(string.Format(CultureInfo.InvariantCulture, "</{0}><{1}>", Commands.TagResult,
                                    Commands.TagDescription));
            sb.Append("Incorrect Server");
            sb.Append(string.Format(CultureInfo.InvariantCulture, "</{0}></{1}>", Commands.TagDescription,
                                    Commands.TagStart));

            Logger.LogInfo("RejectLogonRequest: sb = " + sb);
            // Requires Initialize to have been called; the director is dereferenced here without a
            // null check.
            _director.SendMessageToDataManager("MultiMAMConfigurationTool.LogonDataManager", "LogonReject",
                                               sb.ToString());
        }

        #endregion
    }
}
