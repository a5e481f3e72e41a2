/*
 * Tests drive the shared default TorsalorDialer through Connect and Disconnect and observe it only
 * through its Error and Disconnected events and the configuration file it writes. Each test
 * instance points the process-wide OpenVPN configuration file at a fresh temp path and subscribes
 * its handlers in the constructor. Dispose unsubscribes them and restores the global template and
 * file path, so the next test starts from the original settings. The handlers feed blocking
 * collections and a semaphore, so the test thread can wait, with timeouts, for events raised on
 * other threads.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using PeldeTo;
using Torsalor.OpenVPN;
using Xunit;

namespace Torsalor.Tests
{
    /// <summary>
    /// xUnit runs classes in the same collection one at a time, which these tests need because they
    /// change static configuration and share one dialer instance.
    /// </summary>
    [Collection("OpenVPN")]
    public class TorsalorDialerTests : IDisposable
    {
        /// <summary>
        /// Upper bound for each blocking wait, so a missing event fails the test after 15 s instead
        /// of hanging it.
        /// </summary>
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(15);

        /// <summary>
        /// Captured at construction so Dispose can put back the global values that the tests
        /// overwrite.
        /// </summary>
        private readonly string _template = OpenVPNConfig.OpenVPNConfigurationTemplate;
        private readonly string _file = OpenVPNConfig.OpenVPNConfigurationFile;
        private readonly string _config = Path.Combine(Path.GetTempPath(), $"dialer-{Guid.NewGuid():N}.ovpn");
        private readonly TorsalorDialer _dialer = TorsalorDialer.DefaultInstance;

        /// <summary>
        /// OnError fills this and _errorThreads in pairs, one entry in each per Error event.
        /// </summary>
        private readonly BlockingCollection<ConnectionErrorEventArgs> _errors = new BlockingCollection<ConnectionErrorEventArgs>();
        private readonly BlockingCollection<int> _errorThreads = new BlockingCollection<int>();
        /// <summary>
        /// Counted with Interlocked because the handler runs on the dialer's thread, not the test
        /// thread.
        /// </summary>
        private int _disconnected;
        private readonly SemaphoreSlim _disconnectedSignal = new SemaphoreSlim(0);
        /// <summary>
        /// A hook that runs before the count and the signal, so a test can hold up the Disconnected
        /// handler.
        /// </summary>
        private Action _onDisconnected = () => { };

        public TorsalorDialerTests()
        {
            // Must happen before any Connect so that the dialer writes into the temp path.
            OpenVPNConfig.OpenVPNConfigurationFile = _config;
            _dialer.Error += OnError;
            _dialer.Disconnected += OnDisconnected;
        }

        public void Dispose()
        {
            _dialer.Error -= OnError;
            _dialer.Disconnected -= OnDisconnected;
            OpenVPNConfig.OpenVPNConfigurationTemplate = _template;
            OpenVPNConfig.OpenVPNConfigurationFile = _file;
            File.Delete(_config);
        }

        private void OnError(object sender, ConnectionErrorEventArgs e)
        {
            // The thread id goes in first, so once a test has taken the error, the matching id is
            // already there and Take does not block.
            _errorThreads.Add(Thread.CurrentThread.ManagedThreadId);
            _errors.Add(e);
        }

        private void OnDisconnected(object sender, EventArgs e)
        {
            _onDisconnected();
            Interlocked.Increment(ref _disconnected);
            _disconnectedSignal.Release();
        }

        [Fact]
        public void ConnectWithoutTemplateRaisesErrorAndDialsNothing()
        {
            // A null template makes the dial fail at its first step.
            OpenVPNConfig.OpenVPNConfigurationTemplate = null;
            // Pending later shows whether anything connected to port 52025, which the assertion
            // treats as the management port.
            var peer = new TcpListener(IPAddress.Loopback, 52025);
            peer.Start();
            try
            {
                _dialer.Connect("vpn.example.test", PeldeToProtocol.Automatic);

                // Server is set even though the dial then fails.
                Assert.Equal("vpn.example.test", _dialer.Server);
                Assert.True(_errors.TryTake(out var error, Wait), "no Error raised");
                // The template error itself, not a later step (service, port) failing.
                Assert.Null(error.Exception);
                Assert.NotNull(error.Message);
                // The error arrives on a thread other than the caller's, so the dial runs after
                // Connect has returned.
                Assert.NotEqual(Thread.CurrentThread.ManagedThreadId, _errorThreads.Take());

                // Nothing after it: no service step failing, no management port contacted.
                Assert.False(_errors.TryTake(out _, 1500), "the dial went on after the template error");
                Assert.False(peer.Pending(), "the management port was contacted");
                Assert.False(File.Exists(_config));
            }
            finally
            {
                peer.Stop();
            }
        }

        [Fact]
        public void FailureAfterTheConfigurationIsWrittenReachesErrorWithItsException()
        {
            // Here the service step throws (Mono has no service control); on Windows without the
            // OpenVPN service no management port answers. Either way the dial must end in Error.
            OpenVPNConfig.OpenVPNConfigurationTemplate = "client\ndev tun";

            _dialer.Connect("vpn.example.test", PeldeToProtocol.Shadowsocks);

            // The 40 s limit is longer than Wait because the failure may only come after waiting
            // on a management port.
            Assert.True(_errors.TryTake(out var error, TimeSpan.FromSeconds(40)), "no Error raised");
            Assert.NotNull(error.Exception);
            // The file exists because the dial got past writing it, with the template's lines kept
            // and a remote line added for port 443.
            var lines = File.ReadAllLines(_config);
            Assert.Contains("remote vpn.example.test 443", lines);
            Assert.Contains("dev tun", lines);
        }

        [Fact]
        public void DisconnectRaisesDisconnectedAndCancelsADialNotYetRun()
        {
            OpenVPNConfig.OpenVPNConfigurationTemplate = null;
            var gate = new ManualResetEventSlim();
            // The first Disconnect holds the dialer's queue until the Connect and the second
            // Disconnect have been made.
            _onDisconnected = () => gate.Wait(Wait);

            // The first Disconnect's handler blocks on the gate, so the Connect and the second
            // Disconnect queue behind it. Set then lets all of them run.
            _dialer.Disconnect();
            _dialer.Connect("vpn.example.test", PeldeToProtocol.Automatic);
            _dialer.Disconnect();
            gate.Set();

            // The two waits run in order, each for up to 15 s, and the second runs only if the
            // first succeeded.
            Assert.True(_disconnectedSignal.Wait(Wait) && _disconnectedSignal.Wait(Wait), "Disconnected not raised for each Disconnect");
            // The pause lets any extra Disconnected event arrive before the count is checked.
            Thread.Sleep(500);
            Assert.Equal(2, _disconnected);
            // The superseded Connect never reached its template error (errors from stopping the
            // service, which Mono cannot control, carry an exception).
            Assert.DoesNotContain(_errors.ToArray(), e => e.Exception == null);
        }
    }
}
