// Stand-in for the account API server (not the real service). It answers the paths that
// Torsalor.Clients.TorsalorApiClient calls and computes every answer from the JSON files in Data/.
// Tokens are issued in memory and lost when it stops.
// Microsoft sign-in: this stand-in CANNOT check Microsoft's signature on the id token. It only
// reads the e-mail claim from the token's payload and signs in the user with that e-mail.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace TorsalorApi
{
    public class ApiServer
    {
        private readonly string _dataDirectory;
        private readonly ConcurrentDictionary<string, JObject> _tokens = new ConcurrentDictionary<string, JObject>();
        private HttpListener _listener;
        private string _basePath;
        private JArray _users, _servers, _alarms;
        private JObject _plans, _policies, _versions, _openvpn, _portal;

        public ApiServer(string dataDirectory = null)
        {
            // CodeBase, not Location: a test runner may run a shadow copy without the data files.
            _dataDirectory = dataDirectory ?? Path.Combine(Path.GetDirectoryName(new Uri(typeof(ApiServer).Assembly.CodeBase).LocalPath), "Data");
        }

        /// <summary>
        /// Loads the data files and listens on <paramref name="prefix"/> (ending in '/').
        /// </summary>
        public void Start(string prefix)
        {
            _users = (JArray)Load("users");
            _servers = (JArray)Load("servers");
            _alarms = (JArray)Load("alarms");
            _plans = (JObject)Load("plans");
            _policies = (JObject)Load("policies");
            _versions = (JObject)Load("versions");
            _openvpn = (JObject)Load("openvpn");
            _portal = (JObject)Load("portal");

            _basePath = new Uri(prefix).AbsolutePath;
            _listener = new HttpListener();
            _listener.Prefixes.Add(prefix);
            _listener.Start();
            new Thread(Listen) { IsBackground = true }.Start(_listener);
        }

        public void Stop()
        {
            _listener?.Close();
            _listener = null;
        }

        private JToken Load(string name)
        {
            // Dates stay text, as the client's models keep them; each file opens with a comment.
            using (var reader = new JsonTextReader(File.OpenText(Path.Combine(_dataDirectory, name + ".json"))) { DateParseHandling = DateParseHandling.None })
                return JToken.ReadFrom(reader, new JsonLoadSettings { CommentHandling = CommentHandling.Ignore });
        }

        private void Listen(object state)
        {
            var listener = (HttpListener)state;
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            int status = 200;
            JToken body;
            try
            {
                var request = context.Request;
                string path = request.Url.AbsolutePath.Substring(Math.Min(_basePath.Length, request.Url.AbsolutePath.Length)).Trim('/');
                JObject input = new JObject();
                if (request.HasEntityBody)
                {
                    using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                    {
                        input = JObject.Parse(reader.ReadToEnd());
                    }
                }
                body = Route(request.HttpMethod, path, request, input, ref status) ?? Error(404, "Not Found", ref status);
            }
            catch (Exception ex)
            {
                body = Error(ex is JsonException || ex is FormatException ? 400 : 500, ex.Message, ref status);
            }

            try
            {
                byte[] bytes = Encoding.UTF8.GetBytes(body.ToString(Formatting.None));
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
            catch (HttpListenerException)
            {
                // The caller went away.
            }
        }

        private JToken Route(string method, string path, HttpListenerRequest request, JObject input, ref int status)
        {
            string[] parts = path.Split('/');
            switch (method + " " + path)
            {
                case "POST auth/email":
                    JObject user = FindUser((string)input["email"]);
                    if (user == null || (string)user["password"] != (string)input["password"])
                        return Error(401, "Invalid e-mail address or password.", ref status);
                    return Token(user);
                case "POST auth/microsoft":
                    user = FindUser(EmailClaim((string)input["identity_token"]));
                    return user == null ? Error(401, "No account for this Microsoft sign-in.", ref status) : Token(user);
                case "POST auth/reset-password":
                    user = FindUser((string)input["email"]);
                    if (user == null)
                        return Error(404, "Unknown e-mail address.", ref status);
                    Console.WriteLine($"Password reset requested for {user["email"]}");
                    return new JObject();
                case "GET servers":
                    return _servers;
                case "GET servers/best":
                    return BestServer(request, ref status);
            }

            if (method == "GET" && parts.Length == 2 && parts[0] == "version")
                return _versions[parts[1]] ?? Error(404, "Unknown application key.", ref status);
            if (method == "GET" && parts.Length == 2 && parts[0] == "openvpn")
                return _openvpn[parts[1]] != null
                    ? new JObject { ["openvpn_config"] = _openvpn[parts[1]] }
                    : Error(404, "Unknown protocol.", ref status);
            if (method != "GET" || parts[0] != "user")
                return Error(404, "Not Found", ref status);

            // Everything under user/ belongs to the token's user.
            string header = request.Headers["Authorization"] ?? string.Empty;
            if (!header.StartsWith("Bearer ") || !_tokens.TryGetValue(header.Substring(7), out JObject account))
                return Error(401, "Unauthorized", ref status);

            JObject plan = (JObject)_plans[(string)account["plan"]];
            switch (path)
            {
                case "user":
                    return new JObject(new[] { "company_name", "first_name", "last_name", "email", "is_b2b", "has_alarms" }.Select(k => new JProperty(k, account[k])));
                case "user/plan":
                    return new JObject
                    {
                        ["name"] = account["plan"],
                        ["bandwidth"] = plan["bandwidth"],
                        ["is_unlimited"] = plan["is_unlimited"],
                        ["is_trial"] = plan["is_trial"],
                        ["is_annual"] = plan["is_annual"],
                        ["status"] = account["status"],
                        ["registration_date"] = account["registration_date"],
                        ["next_due_date"] = account["next_due_date"]
                    };
                case "user/policy":
                    return _policies[(string)account["policy"]];
                case "user/bandwidth":
                    decimal total = (decimal)plan["bandwidth"], used = (decimal)account["bytes_used"];
                    return new JObject
                    {
                        ["is_unlimited"] = plan["is_unlimited"],
                        ["bytes_total"] = total,
                        ["bytes_used"] = used,
                        ["bytes_left"] = Math.Max(0, total - used),
                        ["has_radius_account"] = 1,
                        ["radius_expiration_date"] = account["next_due_date"]
                    };
                case "user/alarms/summary":
                    return AlarmSummary(account, Time(request.QueryString["from"]), Time(request.QueryString["to"]));
                case "user/autoauth":
                    return new JObject { ["url"] = AutoAuthUrl((string)account["email"], request.QueryString["page"]) };
            }
            return Error(404, "Not Found", ref status);
        }

        private JObject FindUser(string email) =>
            _users.OfType<JObject>().FirstOrDefault(u => string.Equals((string)u["email"], email, StringComparison.OrdinalIgnoreCase));

        private JObject Token(JObject user)
        {
            string token = Guid.NewGuid().ToString("N");
            _tokens[token] = user;
            return new JObject { ["token"] = token };
        }

        /// <summary>
        /// The e-mail claim of a JWT, read from its payload without checking the signature.
        /// </summary>
        private static string EmailClaim(string idToken)
        {
            string[] parts = (idToken ?? string.Empty).Split('.');
            if (parts.Length < 2)
                return null;
            string payload = parts[1].Replace('-', '+').Replace('_', '/');
            payload = payload.PadRight(payload.Length + (4 - payload.Length % 4) % 4, '=');
            JObject claims = JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(payload)));
            return (string)(claims["email"] ?? claims["preferred_username"]);
        }

        /// <summary>
        /// The least loaded server that matches the filters: alarm servers only when alarms are
        /// asked for (none otherwise); when any of p2p, streaming, b2b is set, a server needs one
        /// of the set features; an optional country code.
        /// </summary>
        private JToken BestServer(HttpListenerRequest request, ref int status)
        {
            bool Flag(string name) => request.QueryString[name] == "1";
            bool alarms = Flag("alarms"), p2p = Flag("p2p"), streaming = Flag("streaming"), b2b = Flag("b2b");
            string country = request.QueryString["country"];

            var best = _servers.OfType<JObject>()
                .Where(s => ((int?)s["is_alarms"] == 1) == alarms)
                .Where(s => !(p2p || streaming || b2b)
                    || (p2p && (int)s["is_p2p"] == 1) || (streaming && (int)s["is_streaming"] == 1) || (b2b && (int)s["is_b2b"] == 1))
                .Where(s => string.IsNullOrEmpty(country) || string.Equals((string)s["country_code"], country, StringComparison.OrdinalIgnoreCase))
                .OrderBy(s => (int)s["load_percentage"])
                .FirstOrDefault();
            return best ?? Error(404, "No server matches the filter.", ref status);
        }

        /// <summary>
        /// Counts the user's alarm records in [from, to] per priority (1 urgent … 5 info), sums
        /// the protected bytes per account, and grades: Bad with any urgent alarm, OK with any
        /// high one, else Good.
        /// </summary>
        private JObject AlarmSummary(JObject user, DateTime from, DateTime to)
        {
            var records = _alarms.OfType<JObject>()
                .Where(a => string.Equals((string)a["email"], (string)user["email"], StringComparison.OrdinalIgnoreCase))
                .Where(a => Time((string)a["time"]) >= from && Time((string)a["time"]) <= to)
                .ToList();
            int Count(int priority) => records.Count(a => (int)a["priority"] == priority);

            var terms = new JObject();
            for (int priority = 1; priority <= 5; priority++)
                terms[priority.ToString(CultureInfo.InvariantCulture)] = Count(priority);

            return new JObject
            {
                ["top"] = new JArray(),
                ["accounts"] = new JArray(records.GroupBy(a => (string)a["account"])
                    .Select(g => new JObject { ["name"] = g.Key, ["bytes"] = g.Sum(a => (long)a["bytes"]) })
                    .OrderByDescending(a => (long)a["bytes"])),
                ["priorities"] = new JObject { ["terms"] = terms, ["missing"] = 0, ["other"] = 0, ["total"] = records.Count },
                ["score"] = Count(1) > 0 ? "Bad" : Count(2) > 0 ? "OK" : "Good"
            };
        }

        /// <summary>
        /// A sign-in link into the customer portal: the e-mail, a timestamp and the SHA-1 of
        /// e-mail, timestamp and the portal's auto-auth key.
        /// </summary>
        private string AutoAuthUrl(string email, string page)
        {
            string timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString(CultureInfo.InvariantCulture);
            string hash;
            using (var sha1 = SHA1.Create())
                hash = string.Concat(sha1.ComputeHash(Encoding.UTF8.GetBytes(email + timestamp + (string)_portal["autoauth_key"])).Select(b => b.ToString("x2")));
            return $"{_portal["url"]}dologin.php?email={Uri.EscapeDataString(email)}&timestamp={timestamp}&hash={hash}&goto={Uri.EscapeDataString(page ?? string.Empty)}";
        }

        private static DateTime Time(string value) =>
            DateTime.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);

        private static JObject Error(int code, string message, ref int status)
        {
            status = code;
            return new JObject { ["code"] = code.ToString(CultureInfo.InvariantCulture), ["message"] = message, ["errors"] = new JArray() };
        }
    }
}
