using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Torsalor.OpenVPN;
using Xunit;

namespace Torsalor.Tests
{
    [Collection("OpenVPN")]
    public class OpenVPNManagementClientTests
    {
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(15);

        [Fact]
        public void DrivesTheTunnelThroughTheManagementPort()
        {
            // Connect takes no address, so the listener must already be bound to the port the
            // client dials.
            var listener = new TcpListener(IPAddress.Loopback, 52025);
            listener.Start();
            var client = new OpenVPNManagementClient();
            var events = new BlockingCollection<string>();
            // These handlers send their replies from inside the event, so the commands they send
            // are the next lines the reader sees.
            client.HoldReceived += (s, e) => { events.Add("hold"); client.EnableState(); client.HoldRelease(); };
            client.PasswordRequired += (s, e) => { events.Add("password"); client.Login(new NetworkCredential("user", "my \"pass\" word")); };
            client.Connected += (s, e) => events.Add("connected");
            client.AuthFailed += (s, e) => events.Add("authfailed");
            client.Disconnected += (s, e) => events.Add("disconnected");

            try
            {
                client.Connect();
                using (var peer = listener.AcceptTcpClient())
                using (var stream = peer.GetStream())
                using (var reader = new StreamReader(stream))
                {
                    // ReadTimeout makes a missing reply fail the test instead of blocking it
                    // forever.
                    stream.ReadTimeout = (int)Wait.TotalMilliseconds;
                    void Send(string text)
                    {
                        var bytes = System.Text.Encoding.ASCII.GetBytes(text);
                        stream.Write(bytes, 0, bytes.Length);
                    }
                    void Say(string line) => Send(line + Environment.NewLine);
                    string Next() => events.TryTake(out var name, Wait) ? name : "timeout";

                    // A line that arrives in two pieces, a pass apart, is read whole.
                    Send(">HOLD:Waiting for ");
                    Thread.Sleep(1500);
                    Say("hold release:0");
                    Assert.Equal("hold", Next());
                    // The hold handler sends "state on" before "hold release", and the lines must
                    // arrive in that order.
                    Assert.Equal("state on", reader.ReadLine());
                    Assert.Equal("hold release", reader.ReadLine());

                    Say(">PASSWORD:Need 'Auth' username/password");
                    Assert.Equal("password", Next());
                    // Quoted, so a space or a quote stays inside the password.
                    Assert.Equal("username \"Auth\" \"user\"", reader.ReadLine());
                    // Inner quotes are escaped with a backslash, so my "pass" word goes out as "my
                    // \"pass\" word".
                    Assert.Equal("password \"Auth\" \"my \\\"pass\\\" word\"", reader.ReadLine());

                    Say(">STATE:1607000000,CONNECTED,SUCCESS,10.8.0.2,198.51.100.7");
                    Assert.Equal("connected", Next());

                    // A PASSWORD line starting with Verification Failed raises AuthFailed, not
                    // PasswordRequired.
                    Say(">PASSWORD:Verification Failed: 'Auth'");
                    Assert.Equal("authfailed", Next());

                    // An EXITING state raises Disconnected and leaves IsConnected false.
                    Say(">STATE:1607000001,EXITING,SIGTERM,,");
                    Assert.Equal("disconnected", Next());
                    Assert.False(client.IsConnected);
                }
            }
            finally
            {
                // Disconnect in finally closes the client's side even when an assertion has
                // failed.
                client.Disconnect();
                listener.Stop();
            }
        }

        [Fact]
        public void ConnectAgainLeavesOnlyTheNewSession()
        {
            var listener = new TcpListener(IPAddress.Loopback, 52025);
            listener.Start();
            var client = new OpenVPNManagementClient();
            int disconnected = 0;
            client.Disconnected += (s, e) => Interlocked.Increment(ref disconnected);

            try
            {
                client.Connect();
                using (listener.AcceptTcpClient())
                {
                    // The first session's thread is in its pause between passes.
                    Thread.Sleep(300);
                    // A second Connect replaces the first session, and the EXITING line below is
                    // written only to the new peer.
                    client.Connect();
                    using (var peer = listener.AcceptTcpClient())
                    {
                        // It wakes while the second session is open.
                        Thread.Sleep(1500);
                        var bytes = System.Text.Encoding.ASCII.GetBytes(">STATE:1607000001,EXITING,SIGTERM,," + Environment.NewLine);
                        peer.GetStream().Write(bytes, 0, bytes.Length);
                        // Gives the client's read loop time to pick up the line.
                        Thread.Sleep(3000);

                        // One Disconnected is expected, from the new session alone. A second would
                        // mean the first session's thread also acted after it woke.
                        Assert.Equal(1, Volatile.Read(ref disconnected));
                    }
                }
            }
            finally
            {
                client.Disconnect();
                listener.Stop();
            }
        }

        [Fact]
        public void ConnectThrowsWhenNothingListens()
        {
            // Nothing listens on the management port here, so Connect throws a SocketException
            // instead of returning.
            Assert.ThrowsAny<SocketException>(() => new OpenVPNManagementClient().Connect());
        }
    }
}
