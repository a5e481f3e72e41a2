/*
 * Talks to an OpenVPN process over its local management port: Connect opens the TCP link and
 * starts a background thread, the public command methods only enqueue text, and that thread both
 * reads status lines and writes queued commands. Each complete line is parsed into an
 * OpenVPNMessage, matched against known hold, password and state texts to raise specific events,
 * then handed to MessageReceived. The queue is shared between callers and the thread under a lock.
 * Disconnect, a cancelled Reconnecting, an Exiting state or any exception ends the thread, which
 * then clears the queue and raises Disconnected unless a newer Connect has taken over.
 */
using Torsalor.Logging;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Torsalor.OpenVPN
{
    public class OpenVPNManagementClient
    {
        /// <summary>
        /// Matched case-insensitively against the message text or, for state lines, against any
        /// parameter, as OpenVPNMessage.Matches does.
        /// </summary>
        private const string HoldMessage = "Waiting for hold release";
        private const string PasswordRequiredMessage = "Need 'Auth' username/password";
        private const string PasswordAuthFailedMessage = "Verification Failed";
        private const string ConnectedMessage = "Connected";
        private const string ReconnectingMessage = "Reconnecting";
        private const string ExitingMessage = "Exiting";

        /// <summary>
        /// All events are invoked on the background thread, so reading and sending pause until each
        /// handler returns.
        /// </summary>
        public event EventHandler<OpenVPNMessageEventArgs> MessageReceived;
        public event EventHandler HoldReceived;
        public event EventHandler PasswordRequired;
        public event EventHandler AuthFailed;
        public event EventHandler Connected;
        public event EventHandler<CancelEventArgs> Reconnecting;
        public event EventHandler Disconnected;

        /// <summary>
        /// Filled by Send on caller threads and drained by OpenVPNThread; each access locks the
        /// queue object itself.
        /// </summary>
        private Queue<string> CommandQueue { get; }

        private TcpClient _openVPNTcpClient;
        private NetworkStream _openVPNStream;
        private Thread _openVPNThread;

        /// <summary>
        /// Turns false once Disconnect nulls the stream and client, which both ends the read loop
        /// and makes Send drop commands.
        /// </summary>
        public bool IsConnected { get => _openVPNStream != null && _openVPNTcpClient != null && _openVPNTcpClient.Connected; }

        public OpenVPNManagementClient()
        {
            this.CommandQueue = new Queue<string>();
        }

        public void Connect()
        {
            // Drops any previous session first; the old thread ends at its next pass, leaving the
            // queue and Disconnected to the new session.
            this.Disconnect();

            Logger.DefaultInstance.Write("Connecting OpenVPN management client.", "openvpn");

            // Port 52025 is the management port OpenVPNConfig writes; if nothing listens there the
            // constructor throws and Connect passes the exception to its caller.
            this._openVPNTcpClient = new TcpClient("localhost", 52025);
            this._openVPNStream = _openVPNTcpClient.GetStream();

            // A background thread, so it does not keep the process alive on exit.
            this._openVPNThread = new Thread(OpenVPNThread) { Name = "OpenVPNThread", IsBackground = true };
            this._openVPNThread.Start();
        }

        public void Disconnect()
        {
            if (this._openVPNStream != null)
            {
                this._openVPNStream.Dispose();
                this._openVPNStream = null;
            }

            if (this._openVPNTcpClient != null)
            {
                this._openVPNTcpClient.Close();
                this._openVPNTcpClient = null;
            }

            // Clearing the field is what stops the running thread, since its loop only continues
            // while the field still names that thread.
            this._openVPNThread = null;
        }

        public void HoldRelease()
        {
            // Answers management-hold, letting OpenVPN continue past the hold that HoldReceived
            // reports.
            this.Send("hold release");
        }

        public void EnableState()
        {
            // Turns on real-time state lines, which the State branch of the thread turns into
            // Connected, Reconnecting and Disconnected.
            this.Send("state on");
        }

        public void Login(NetworkCredential credential)
        {
            // The realm "Auth" is the one named in the prompt that raises PasswordRequired; the
            // two lines are written on consecutive thread passes, about a second apart.
            this.Send("username \"Auth\" " + Quote(credential.UserName));
            this.Send("password \"Auth\" " + Quote(credential.Password));
        }

        // The management interface splits a command on spaces outside double quotes, where '\' escapes.
        private static string Quote(string value) => "\"" + value.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";

        private void Send(string command)
        {
            // Commands issued while disconnected are dropped, not kept for the next session.
            if (!this.IsConnected) { return; }

            lock (this.CommandQueue) { this.CommandQueue.Enqueue(command); }
        }

        public void OpenVPNThread()
        {
            try
            {
                // A line that is not complete yet is kept for the next pass.
                string data = string.Empty;

                while (this.IsConnected && this._openVPNThread == Thread.CurrentThread)
                {
                    // Status read
                    while (this._openVPNStream.DataAvailable)
                    {
                        // Create message
                        string indata = data;

                        // Bytes are read one at a time and only while already buffered, so a line
                        // split across packets is completed on a later pass.
                        data = indata + (char)this._openVPNStream.ReadByte();

                        // A line ends at Environment.NewLine; one reaching 512 characters without
                        // it is cut there, and the rest is parsed as a separate message.
                        if (data.EndsWith(Environment.NewLine) || data.Length >= 512)
                        {
                            // The newline is stripped first, e.g. ">HOLD:Waiting for hold
                            // release:0" becomes a Hold message whose text matches HoldMessage.
                            OpenVPNMessage message = new OpenVPNMessage(data.Replace(Environment.NewLine, string.Empty));

                            // Handle built-in messages
                            switch (message.MessageType)
                            {
                                case OpenVPNMessageType.Hold:
                                    if (message.Matches(HoldMessage))
                                    {
                                        Logger.DefaultInstance.Write("Event: HoldReceived", "openvpn");
                                        this.HoldReceived?.Invoke(this, EventArgs.Empty);
                                    }
                                    break;
                                case OpenVPNMessageType.Password:
                                    if (message.Matches(PasswordRequiredMessage))
                                    {
                                        Logger.DefaultInstance.Write("Event: PasswordRequired", "openvpn");
                                        this.PasswordRequired?.Invoke(this, EventArgs.Empty);
                                    }
                                    else if (message.Matches(PasswordAuthFailedMessage))
                                    {
                                        Logger.DefaultInstance.Write("Event: AuthFailed", "openvpn");
                                        this.AuthFailed?.Invoke(this, EventArgs.Empty);
                                    }
                                    break;
                                case OpenVPNMessageType.State:
                                    if (message.Matches(ConnectedMessage))
                                    {
                                        Logger.DefaultInstance.Write("Event: Connected", "openvpn");
                                        this.Connected?.Invoke(this, EventArgs.Empty);
                                    }
                                    else if (message.Matches(ReconnectingMessage))
                                    {
                                        Logger.DefaultInstance.Write("Event: Reconnecting", "openvpn");
                                        var reconnectingEvent = new CancelEventArgs();
                                        this.Reconnecting?.Invoke(this, reconnectingEvent);

                                        // Any handler that sets Cancel ends the session here; the
                                        // loop then exits and Disconnected is raised after it.
                                        if (reconnectingEvent.Cancel)
                                        {
                                            this.Disconnect();
                                        }
                                    }
                                    else if (message.Matches(ExitingMessage))
                                    {
                                        Logger.DefaultInstance.Write("Event: Disconnected", "openvpn");
                                        // No event is raised here; Disconnect stops the loop and
                                        // Disconnected follows after it, the same path as a
                                        // cancelled reconnect.
                                        this.Disconnect();
                                    }
                                    break;
                            }

                            // Every complete line, whether handled above or not, is logged and
                            // passed to MessageReceived after any specific event.
                            Logger.DefaultInstance.Write($"<- {message}", "openvpn");
                            this.MessageReceived?.Invoke(this, new OpenVPNMessageEventArgs(message));
                            data = string.Empty;
                            // Leaves the read loop after one message so a queued command can go
                            // out; each one-second pass reads at most one line and writes at most
                            // one command.
                            break;
                        }
                    }

                    // Message send
                    lock (this.CommandQueue)
                    {
                        if (this.CommandQueue.Any())
                        {
                            string openVPNMessage = this.CommandQueue.Dequeue();
                            var bytes = Encoding.Default.GetBytes(openVPNMessage + Environment.NewLine);

                            _openVPNStream.Write(bytes, 0, bytes.Length);

                            // Keeps the password out of the log; the username command is logged in
                            // full.
                            if (openVPNMessage.StartsWith("password"))
                            {
                                Logger.DefaultInstance.Write("-> password", "openvpn");
                            }
                            else
                            {
                                Logger.DefaultInstance.Write("-> " + openVPNMessage, "openvpn");
                            }
                        }
                    }

                    // This pause sets the pace: three queued commands take about three seconds to
                    // send, and replies wait up to a second to be read.
                    Thread.Sleep(1000);
                }
            }
            catch (Exception ex)
            {
                // A failure in reading, writing or any event handler ends the session with only
                // the exception's type and message logged.
                Logger.DefaultInstance.Write(ex.GetType().Name + ": " + ex.Message, "openvpn");
            }

            // A session that a newer Connect replaced leaves the queue and Disconnected to that one.
            if (this._openVPNThread != null && this._openVPNThread != Thread.CurrentThread) { return; }

            lock (this.CommandQueue)
            {
                // Leftover commands are discarded so none is sent on a later session.
                this.CommandQueue.Clear();
            }

            Logger.DefaultInstance.Write("Closing OpenVPN session.", "openvpn");
            this.Disconnected?.Invoke(this, EventArgs.Empty);
        }
    }
}
