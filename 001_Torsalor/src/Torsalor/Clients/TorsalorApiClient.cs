/*
 * Wraps each account-API endpoint as a typed call over ApiClient.Send, building the path and query
 * text and choosing the reply type. Before every request PrepareRequest asks the TokenRequested
 * handler for a token and adds it as a Bearer header. After the reply, Call raises TorsalorError
 * when the server sent an error body, and returns the response unchanged either way. A request
 * that gets no usable answer reaches callers only through the base class's ApiError and a response
 * with neither Success nor HasError set.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security;
using System.Threading.Tasks;
using Torsalor.Models;

namespace Torsalor.Clients
{
    /// <summary>
    /// The account API: sign-in, account details, servers, alarms, versions and the OpenVPN
    /// template. Each request carries the token the <see cref="TokenRequested"/> handler sets;
    /// every error reply also raises <see cref="TorsalorError"/>.
    /// </summary>
    public class TorsalorApiClient : ApiClient
    {
        public static TorsalorApiClient DefaultInstance { get; } = new TorsalorApiClient();

        public event EventHandler<TorsalorErrorEventArgs> TorsalorError;
        public event EventHandler<TokenEventArgs> TokenRequested;

        /// <summary>
        /// The API host is the one the app's autopilot judges the network by; /api= overrides it.
        /// </summary>
        public TorsalorApiClient()
            : base(new Uri("https://api1.peldeto.com/"))
        {
        }

        public Task<ClientResponse<LoginResponse, ErrorResponse>> AuthEmail(string email, SecureString password) =>
            Call<LoginResponse>(HttpMethod.Post, "auth/email", new EmailLoginRequest(email, password));

        public Task<ClientResponse<LoginResponse, ErrorResponse>> AuthMicrosoft(string idToken) =>
            Call<LoginResponse>(HttpMethod.Post, "auth/microsoft", new IdTokenLoginRequest(idToken));

        public Task<ClientResponse<EmptyResponse, ErrorResponse>> ResetPassword(string email) =>
            Call<EmptyResponse>(HttpMethod.Post, "auth/reset-password", new EmailRequest(email));

        public Task<ClientResponse<UserResponse, ErrorResponse>> UserInformation() =>
            Call<UserResponse>(HttpMethod.Get, "user");

        public Task<ClientResponse<PlanResponse, ErrorResponse>> PlanInformation() =>
            Call<PlanResponse>(HttpMethod.Get, "user/plan");

        public Task<ClientResponse<PolicyResponse, ErrorResponse>> Policy() =>
            Call<PolicyResponse>(HttpMethod.Get, "user/policy");

        public Task<ClientResponse<BandwidthResponse, ErrorResponse>> Bandwidth() =>
            Call<BandwidthResponse>(HttpMethod.Get, "user/bandwidth");

        /// <summary>
        /// Both bounds are converted to UTC and written in the round-trip "o" pattern, then
        /// escaped, so the colons and the trailing Z become query-safe text; ToUniversalTime treats
        /// a value of unspecified kind as local time.
        /// </summary>
        public Task<ClientResponse<AlarmSummaryResponse, ErrorResponse>> AlarmSummary(DateTime from, DateTime to) =>
            Call<AlarmSummaryResponse>(HttpMethod.Get, $"user/alarms/summary?from={Time(from)}&to={Time(to)}");

        /// <summary>
        /// A null page is sent as an empty page= value, because Uri.EscapeDataString throws on
        /// null.
        /// </summary>
        public Task<ClientResponse<AutoAuthUrlResponse, ErrorResponse>> GetAutoAuthUrl(string page) =>
            Call<AutoAuthUrlResponse>(HttpMethod.Get, "user/autoauth?page=" + Uri.EscapeDataString(page ?? string.Empty));

        public Task<ClientResponse<IEnumerable<ServerResponse>, ErrorResponse>> ServerList() =>
            Call<IEnumerable<ServerResponse>>(HttpMethod.Get, "servers");

        /// <summary>
        /// Each bool becomes "1" or "0" through Flag. For example, allowAlarms true, the other
        /// flags false and a null countryCode give
        /// servers/best?alarms=1&amp;p2p=0&amp;streaming=0&amp;b2b=0&amp;country=.
        /// </summary>
        public Task<ClientResponse<ServerResponse, ErrorResponse>> BestServer(bool allowAlarms, bool p2p, bool streaming, bool b2b, string countryCode) =>
            Call<ServerResponse>(HttpMethod.Get, $"servers/best?alarms={Flag(allowAlarms)}&p2p={Flag(p2p)}&streaming={Flag(streaming)}&b2b={Flag(b2b)}&country={Uri.EscapeDataString(countryCode ?? string.Empty)}");

        /// <summary>
        /// Unlike page and countryCode, key is not null-guarded: a null key makes EscapeDataString
        /// throw here, directly to the caller, before Send or ApiError is reached.
        /// </summary>
        public Task<ClientResponse<AppVersionResponse, ErrorResponse>> AppVersion(string key) =>
            Call<AppVersionResponse>(HttpMethod.Get, "version/" + Uri.EscapeDataString(key));

        public Task<ClientResponse<OpenVPNConfigResponse, ErrorResponse>> OpenVPNConfig(string protocol) =>
            Call<OpenVPNConfigResponse>(HttpMethod.Get, "openvpn/" + Uri.EscapeDataString(protocol));

        /// <summary>
        /// The handler is asked once per request, so a token it hands out after sign-in applies
        /// from the next call on, and the client itself stores no token. A null or empty token
        /// leaves the request without an Authorization header.
        /// </summary>
        protected override void PrepareRequest(HttpRequestMessage request)
        {
            var args = new TokenEventArgs();
            TokenRequested?.Invoke(this, args);
            if (!string.IsNullOrEmpty(args.Token))
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", args.Token);
            }
        }

        /// <summary>
        /// Send catches its own failures, so awaiting it does not throw. When HasError is set,
        /// Error is non-null, because Send sets HasError only after a non-null error body. Each
        /// extra error is turned into text with its null items kept as null, and a missing errors
        /// list gives null Errors.
        /// </summary>
        private async Task<ClientResponse<T, ErrorResponse>> Call<T>(HttpMethod method, string path, object body = null)
        {
            var response = await Send<T, ErrorResponse>(method, path, body).ConfigureAwait(false);
            if (response.HasError)
            {
                var error = response.Error;
                TorsalorError?.Invoke(this, new TorsalorErrorEventArgs(error.code, error.message, error.errors?.Select(e => e?.ToString()).ToArray()));
            }
            return response;
        }

        private static string Flag(bool value) => value ? "1" : "0";

        private static string Time(DateTime value) => Uri.EscapeDataString(value.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture));
    }
}
