// Stand-in for the ElleZo sign-in service that 070's RestElleZo opens and calls. The widget
// (/widget) and a custom page (/page) have no one to ask: each signs a new account in at once and
// redirects to /widget/result with the exit code and the session as the message, which the
// dialog controller reads from the url. /token exchanges a refresh token for a new session; an
// unknown or spent refresh token is refused as an invalid grant. Accounts and tokens live in memory for the server's life.
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;

namespace StandIns
{
    public sealed class ElleZoServer : StandInServer
    {
        public const int ExpiresInSeconds = 3600;

        private readonly ConcurrentDictionary<string, string> _refreshTokens = new ConcurrentDictionary<string, string>();
        private readonly ConcurrentDictionary<string, string> _accessTokens = new ConcurrentDictionary<string, string>();
        private int _accounts;

        private ElleZoServer()
        {
        }

        public static async Task<ElleZoServer> StartAsync(int port)
        {
            var server = new ElleZoServer();
            await server.ListenAsync(port);
            return server;
        }

        /// <summary>The account an access token was given to, or null: how the user service checks an ElleZo token.</summary>
        public string AccountOf(string accessToken) => accessToken != null && _accessTokens.TryGetValue(accessToken, out var account) ? account : null;

        protected override void Map(WebApplication app)
        {
            app.MapGet("/widget", SignIn);
            app.MapGet("/page", SignIn);
            app.MapGet("/widget/result", c => c.Response.WriteAsync("signed in"));
            app.MapPost("/token", Token);
        }

        private Task SignIn(HttpContext context)
        {
            var query = context.Request.Query;
            if (string.IsNullOrEmpty(query["client_id"]))
            {
                context.Response.StatusCode = 400;
                return Task.CompletedTask;
            }

            var account = "ellezo-" + System.Threading.Interlocked.Increment(ref _accounts);
            var session = NewSession(account);
            session.Remove("ocid");
            context.Response.Redirect("/widget/result?exitCode=AUTHENTICATION_SUCCESS&message=" + Uri.EscapeDataString(session.ToString(Newtonsoft.Json.Formatting.None)));
            return Task.CompletedTask;
        }

        private Task Token(HttpContext context)
        {
            var query = context.Request.Query;
            string token = query["refresh_token"];
            if (query["grant_type"] != "refresh_token" || string.IsNullOrEmpty(query["client_id"]) || token == null
                || !_refreshTokens.TryRemove(token, out var account))
            {
                return WriteJson(context.Response, new JObject { ["error"] = "invalid_grant", ["error_description"] = "unknown refresh token" }, 400);
            }

            var session = NewSession(account);
            session["expires_in"] = ExpiresInSeconds.ToString();
            return WriteJson(context.Response, session);
        }

        private JObject NewSession(string account)
        {
            var access = NewToken("access");
            var refresh = NewToken("refresh");
            _accessTokens[access] = account;
            _refreshTokens[refresh] = account;
            return new JObject { ["access_token"] = access, ["refresh_token"] = refresh, ["expires_in"] = ExpiresInSeconds, ["ocid"] = account };
        }
    }
}
