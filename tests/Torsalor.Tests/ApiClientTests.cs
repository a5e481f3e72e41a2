/*
 * Runs TorsalorApiClient against an in-process ApiServer on a loopback port chosen per test, and
 * checks replies, the TokenRequested hook and how failures reach the TorsalorError and ApiError
 * events. xUnit builds a new instance for each test, so each test gets its own server and client.
 * The constructor starts the server and points BaseUri at it, and Dispose stops it. An error reply
 * from the server should raise TorsalorError and leave ApiError silent. A failure to reach any
 * server should raise ApiError only.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Threading.Tasks;
using Torsalor.Clients;
using TorsalorApi;
using Xunit;

namespace Torsalor.Tests
{
    /// <summary>
    /// TorsalorApiClient against the API stand-in (stubs/TorsalorApi) on a free loopback port.
    /// </summary>
    public class ApiClientTests : IDisposable
    {
        private readonly ApiServer _server = new ApiServer();
        private readonly TorsalorApiClient _client = new TorsalorApiClient();

        public ApiClientTests()
        {
            // The prefix ends in '/', the form the server's own Main also insists on. BaseUri
            // takes the same string, so every request goes to this test's server.
            string prefix = $"http://127.0.0.1:{FreePort()}/";
            _server.Start(prefix);
            _client.BaseUri = new Uri(prefix);
        }

        public void Dispose() => _server.Stop();

        [Fact]
        public async Task EmailSignInTokenGivesThatUsersDetails()
        {
            var login = await _client.AuthEmail("pro@example.com", Secure("pro12345"));
            Assert.True(login.Success);
            Assert.False(string.IsNullOrEmpty(login.Result.token));

            // Authenticated calls get their token by raising TokenRequested, and this handler
            // fills it in from the sign-in reply.
            _client.TokenRequested += (s, e) => e.Token = login.Result.token;
            var user = await _client.UserInformation();
            var plan = await _client.PlanInformation();

            Assert.True(user.Success);
            Assert.Equal("pro@example.com", user.Result.email);
            Assert.Equal("Example B.V.", user.Result.company_name);
            // has_alarms comes back as the string "1", not a number; UserModel later turns such
            // strings into flags.
            Assert.Equal("1", user.Result.has_alarms);
            Assert.True(plan.Success);
            Assert.Equal("Business", plan.Result.name);
            Assert.Equal("Active", plan.Result.status);
        }

        [Fact]
        public async Task ServerListAndBestServerWithFilterAndCountry()
        {
            var list = await _client.ServerList();
            Assert.True(list.Success);
            // The test expects the server's list to hold exactly eight entries, so a change to
            // that data must change this count.
            Assert.Equal(8, list.Result.Count());
            // coordinates[1] is the latitude, because points list longitude first, as the
            // ServerModel test also checks.
            Assert.Contains(list.Result, s => s.short_name == "de2" && s.is_streaming == 1 && s.location.coordinates[1] == 52.52m);

            // de2 is less loaded but has no P2P.
            var p2pGermany = await _client.BestServer(false, true, false, false, "DE");
            Assert.True(p2pGermany.Success);
            Assert.Equal("de1", p2pGermany.Result.short_name);

            // With the first flag set and no country, the pick is expected to be nl-ca1.
            var alarms = await _client.BestServer(true, false, false, false, null);
            Assert.Equal("nl-ca1", alarms.Result.short_name);
        }

        [Fact]
        public async Task WrongPasswordRaisesTorsalorError()
        {
            TorsalorErrorEventArgs raised = null;
            bool apiError = false;
            // Both events are hooked, so the test can tell which path a failed call takes.
            _client.TorsalorError += (s, e) => raised = e;
            ((ApiClient)_client).ApiError += (s, e) => apiError = true;

            var login = await _client.AuthEmail("pro@example.com", Secure("wrong"));

            Assert.False(login.Success);
            Assert.True(login.HasError);
            Assert.Equal("401", login.Error.code);
            Assert.NotNull(raised);
            Assert.Equal("401", raised.ErrorCode);
            Assert.False(string.IsNullOrEmpty(raised.ErrorMessage));
            // A 401 reply is an answer from the server, not a failure to reach it, so ApiError
            // must stay silent.
            Assert.False(apiError);
        }

        [Fact]
        public async Task NoTokenGivesErrorReply()
        {
            // No TokenRequested handler is attached here, so the request carries no token and the
            // server answers 401 with no Result.
            var user = await _client.UserInformation();

            Assert.False(user.Success);
            Assert.True(user.HasError);
            Assert.Equal("401", user.Error.code);
            Assert.Null(user.Result);
        }

        [Fact]
        public async Task NoServerListeningRaisesApiError()
        {
            // This port is fetched fresh and nothing is bound to it, so the request fails before
            // any reply arrives.
            _client.BaseUri = new Uri($"http://127.0.0.1:{FreePort()}/");
            UnhandledExceptionEventArgs raised = null;
            bool torsalorError = false;
            ((ApiClient)_client).ApiError += (s, e) => raised = e;
            _client.TorsalorError += (s, e) => torsalorError = true;

            var version = await _client.AppVersion("win");

            Assert.False(version.Success);
            // HasError stays false because no error body came back; the exception reaches the test
            // only through ApiError.
            Assert.False(version.HasError);
            Assert.NotNull(raised);
            Assert.IsAssignableFrom<Exception>(raised.ExceptionObject);
            Assert.False(torsalorError);
        }

        /// <summary>
        /// Builds the SecureString that AuthEmail takes, appending one character at a time.
        /// </summary>
        private static SecureString Secure(string text)
        {
            var secure = new SecureString();
            foreach (char c in text)
                secure.AppendChar(c);
            return secure;
        }

        private static int FreePort()
        {
            // Port 0 lets the OS pick an unused port. The listener is stopped at once, so the
            // caller can bind that port itself.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
