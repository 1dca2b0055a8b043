// Stand-in for the user service that 065's REST calls and 082's facade talk to: device and
// installation-token registration, mobile login and refresh, the signed-in user, consents and
// login tracking, and registration with an ElleZo account (its access token checked with the
// ElleZo service that the server is given). Users, tokens and answers live in memory for the server's life: a registration
// of a known device or installation token finds its user again, a login token is spent by its
// login, and a session or refresh token is valid until it expires or is refreshed. No consent is
// asked for unless a test's own RequireConsent call names one: then a login waits (consent
// required) until the user's answer, with every parameter the consent declares, is saved. Errors
// come as the service's error body ({code, message, incidentId}) with the codes the clients map.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Newtonsoft.Json.Linq;

namespace StandIns
{
    public sealed class UserServiceServer : StandInServer
    {
        public static readonly TimeSpan SessionTtl = TimeSpan.FromHours(1);
        public static readonly TimeSpan RefreshTtl = TimeSpan.FromDays(30);

        private readonly ConcurrentDictionary<string, User> _usersByCredential = new ConcurrentDictionary<string, User>();
        private readonly ConcurrentDictionary<string, User> _usersByInstallationToken = new ConcurrentDictionary<string, User>();
        private readonly ConcurrentDictionary<string, User> _loginTokens = new ConcurrentDictionary<string, User>();
        private readonly ConcurrentDictionary<string, Session> _sessions = new ConcurrentDictionary<string, Session>();
        private readonly ConcurrentDictionary<string, Session> _refreshTokens = new ConcurrentDictionary<string, Session>();
        private readonly ConcurrentDictionary<string, (int Version, JArray Parameters)> _requiredConsents = new ConcurrentDictionary<string, (int, JArray)>();
        private int _userCount;

        /// <summary>The logins tracked, as "platform:device guid:AppsFlyer id".</summary>
        public readonly ConcurrentQueue<string> TrackedLogins = new ConcurrentQueue<string>();

        private readonly Func<string, string> _elleZoAccount;

        private UserServiceServer(Func<string, string> elleZoAccount)
        {
            _elleZoAccount = elleZoAccount;
        }

        /// <summary>elleZoAccount gives the ElleZo account of an access token, or null for one it did not give.</summary>
        public static async Task<UserServiceServer> StartAsync(int port, Func<string, string> elleZoAccount = null)
        {
            var server = new UserServiceServer(elleZoAccount);
            await server.ListenAsync(port);
            return server;
        }

        /// <summary>Asks every user for the consent (its version and the parameters an answer fills) before a login.</summary>
        public void RequireConsent(string consent, int versionId, params (string Name, string Type)[] parameters)
        {
            _requiredConsents[consent] = (versionId, new JArray(parameters.Select(p => new JObject { ["name"] = p.Name, ["type"] = p.Type })));
        }

        protected override void Map(WebApplication app)
        {
            app.MapPost("/mobile-user-registration-service/migration/registration/{platform}", RegisterDevice);
            app.MapPost("/installation-id-user-registration-service/public/v1/registration", c => Registered(c, NewUser("installation"), true, null));
            app.MapPost("/installation-id-user-registration-service/public/v1/registration/refresh", RefreshInstallationToken);
            app.MapPost("/one-user-registration-service/registration", RegisterElleZo);
            app.MapPost("/login-service/v2/login/mobile", Login);
            app.MapPost("/login-service/v2/refresh/mobile", Refresh);
            app.MapGet("/login-service/me", Me);
            app.MapPost("/consents/public/", Consents);
            app.MapPost("/consents/public/{type}", AnswerConsent);
            app.MapPost("/login-tracking-service/public/v2/track/{platform}", Track);
        }

        private async Task RegisterDevice(HttpContext context)
        {
            var body = await ReadJson(context.Request);
            var platform = (string)context.GetRouteValue("platform");
            var deviceId = (string)(body["androidId"] ?? body["idForVendor"] ?? body["guid"]);
            var installationToken = (string)body["installationToken"];
            if (string.IsNullOrEmpty((string)body["guid"]) || string.IsNullOrEmpty((string)body["clientTypeName"]))
            {
                await Error(context, 400, "-186008");
                return;
            }

            User user = null;
            if (!string.IsNullOrEmpty(installationToken))
            {
                _usersByInstallationToken.TryGetValue(installationToken, out user);
            }

            var first = false;
            user ??= _usersByCredential.GetOrAdd(platform + ":" + deviceId, _ =>
            {
                first = true;
                return NewUser(platform);
            });
            await Registered(context, user, first, installationToken);
        }

        private async Task RegisterElleZo(HttpContext context)
        {
            var account = _elleZoAccount?.Invoke((string)(await ReadJson(context.Request))["accessToken"]);
            if (account == null)
            {
                await Error(context, 401, "10101");
                return;
            }

            var first = false;
            var user = _usersByCredential.GetOrAdd("ellezo:" + account, _ =>
            {
                first = true;
                return NewUser("ellezo");
            });
            await Registered(context, user, first, null);
        }

        private async Task RefreshInstallationToken(HttpContext context)
        {
            var token = (string)(await ReadJson(context.Request))["installationToken"];
            if (token == null || !_usersByInstallationToken.TryRemove(token, out var user))
            {
                await Error(context, 401, "-186001");
                return;
            }

            await Registered(context, user, false, null);
        }

        private Task Registered(HttpContext context, User user, bool first, string installationToken)
        {
            installationToken ??= NewToken("installation");
            _usersByInstallationToken[installationToken] = user;
            var loginToken = NewToken("login");
            _loginTokens[loginToken] = user;
            return WriteJson(context.Response, new JObject
            {
                ["loginToken"] = loginToken, ["firstRegistration"] = first, ["installationToken"] = installationToken
            });
        }

        private async Task Login(HttpContext context)
        {
            var body = await ReadJson(context.Request);
            var token = (string)body["loginToken"];
            if (token == null || !_loginTokens.TryGetValue(token, out var user))
            {
                await Error(context, 401, "10101");
                return;
            }

            if (_requiredConsents.Any(c => !user.Consents.TryGetValue(c.Key, out var version) || version < c.Value.Version))
            {
                await Error(context, 403, "10116");
                return;
            }

            _loginTokens.TryRemove(token, out _);
            await NewSession(context, user);
        }

        private async Task Refresh(HttpContext context)
        {
            var body = await ReadJson(context.Request);
            var token = (string)body["refreshToken"];
            if (token == null || !_refreshTokens.TryRemove(token, out var old) || old.RefreshExpires < DateTime.UtcNow)
            {
                await Error(context, 401, "10104");
                return;
            }

            _sessions.TryRemove(old.SessionToken, out _);
            await NewSession(context, old.User);
        }

        private Task NewSession(HttpContext context, User user)
        {
            var session = new Session
            {
                User = user,
                SessionId = NewToken("sid"),
                SessionToken = NewToken("session"),
                RefreshToken = NewToken("refresh"),
                SessionExpires = DateTime.UtcNow + SessionTtl,
                RefreshExpires = DateTime.UtcNow + RefreshTtl
            };
            _sessions[session.SessionToken] = session;
            _refreshTokens[session.RefreshToken] = session;
            context.Response.Headers["X-SessionToken-Ttl"] = ((int)SessionTtl.TotalSeconds).ToString();
            context.Response.Headers["X-RefreshToken-Ttl"] = ((int)RefreshTtl.TotalSeconds).ToString();
            return WriteJson(context.Response, new JObject { ["sessionToken"] = session.SessionToken, ["refreshToken"] = session.RefreshToken });
        }

        private Task Me(HttpContext context)
        {
            var session = SignedIn(context);
            if (session == null)
            {
                return Error(context, 401, "10104");
            }

            return WriteJson(context.Response, new JObject
            {
                ["userId"] = session.User.Id,
                ["sessionId"] = session.SessionId,
                ["credentialType"] = session.User.CredentialType,
                ["credentialValue"] = session.User.Id,
                ["activeCredentialTypes"] = new JArray(session.User.CredentialType)
            });
        }

        /// <summary>The consents asked for (required until answered) and those the user answered.</summary>
        private async Task Consents(HttpContext context)
        {
            var user = FindUser(await ReadJson(context.Request));
            if (user == null)
            {
                await Error(context, 401, "10104");
                return;
            }

            var consents = user.Consents.Where(c => !_requiredConsents.ContainsKey(c.Key))
                .Select(c => new JObject { ["consent"] = c.Key, ["status"] = "accepted", ["priority"] = 0, ["versionId"] = c.Value })
                .Concat(_requiredConsents.Select(c => new JObject
                {
                    ["consent"] = c.Key,
                    ["status"] = user.Consents.TryGetValue(c.Key, out var version) && version >= c.Value.Version ? "accepted" : "required",
                    ["priority"] = 0,
                    ["versionId"] = c.Value.Version,
                    ["parameters"] = c.Value.Parameters
                }));
            await WriteJson(context.Response, new JObject { ["consents"] = new JArray(consents) });
        }

        private async Task AnswerConsent(HttpContext context)
        {
            var body = await ReadJson(context.Request);
            var user = FindUser(body);
            if (user == null)
            {
                await Error(context, 401, "10104");
                return;
            }

            var consent = (string)context.GetRouteValue("type");
            var answer = body["parameters"] as JObject;
            if (_requiredConsents.TryGetValue(consent, out var required)
                && required.Parameters.Any(p => answer?[(string)p["name"]] == null))
            {
                await Error(context, 400, "10100");
                return;
            }

            user.Consents[consent] = (int?)body["versionId"] ?? 0;
            context.Response.StatusCode = 200;
        }

        private async Task Track(HttpContext context)
        {
            var body = await ReadJson(context.Request);
            if (string.IsNullOrEmpty((string)body["guid"]))
            {
                await Error(context, 400, "10100");
                return;
            }

            TrackedLogins.Enqueue(context.GetRouteValue("platform") + ":" + body["guid"] + ":" + body["appsflyerId"]);
            context.Response.StatusCode = 200;
        }

        private User FindUser(JObject body)
        {
            if (body["loginToken"] is JValue login && login.Value != null && _loginTokens.TryGetValue((string)login, out var user))
            {
                return user;
            }

            return body["refreshToken"] is JValue refresh && refresh.Value != null && _refreshTokens.TryGetValue((string)refresh, out var session)
                ? session.User
                : null;
        }

        private Session SignedIn(HttpContext context)
        {
            return _sessions.TryGetValue(context.Request.Headers["sessionToken"].ToString(), out var session) && session.SessionExpires > DateTime.UtcNow
                ? session
                : null;
        }

        private User NewUser(string credentialType)
        {
            return new User { Id = "user-" + System.Threading.Interlocked.Increment(ref _userCount), CredentialType = credentialType };
        }

        private static Task Error(HttpContext context, int status, string code)
        {
            return WriteJson(context.Response, new JObject
            {
                ["code"] = code, ["message"] = "refused (" + code + ")", ["incidentId"] = NewToken("incident")
            }, status);
        }

        private sealed class User
        {
            public string Id;
            public string CredentialType;
            public readonly ConcurrentDictionary<string, int> Consents = new ConcurrentDictionary<string, int>();
        }

        private sealed class Session
        {
            public User User;
            public string SessionId;
            public string SessionToken;
            public string RefreshToken;
            public DateTime SessionExpires;
            public DateTime RefreshExpires;
        }
    }
}
