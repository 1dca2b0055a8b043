/*
 * Tests the ElleZo sign-in against a TestServer whose lambda answers each request. A path starting
 * with /widget? gets the widget's result, and any other path is treated as the token refresh call.
 * Some tests build two ElleZoHost instances over one folder to act out an app restart, so a
 * session stored by the first host is read by the second. The assertions check when the browser
 * dialog opens, what the refresh request carries, which exit codes become which exceptions, and
 * when the session file exists.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ElleZo.Exceptions;
using Http.Tests;
using static SignIn.Tests.UserServiceHost;

namespace SignIn.Tests
{
    public class ElleZoTests
    {
        /// <summary>
        /// Builds the 302 redirect to /done that ends the widget. The message goes through
        /// Uri.EscapeDataString so the braces, quotes and colons of a JSON message survive inside
        /// the query string.
        /// </summary>
        private static string WidgetResult(string exitCode, string message) =>
            Reply(302, "", "Location: /done?exitCode=" + exitCode + "&message=" + Uri.EscapeDataString(message));

        /// <summary>
        /// A successful widget result whose message is the token JSON. Later checks expect access-1
        /// to be returned and refresh-1 to be sent on refresh.
        /// </summary>
        private static readonly string SignedIn =
            WidgetResult("AUTHENTICATION_SUCCESS", "{\"access_token\":\"access-1\",\"refresh_token\":\"refresh-1\",\"expires_in\":3600}");

        [Fact]
        public async Task WidgetSignInStoresTheSessionWhichIsReusedThenRefreshed()
        {
            // The second token set gives expires_in as a JSON string, while the widget gives it as
            // a number.
            using var server = new TestServer(r => r.Path.StartsWith("/widget?") ? SignedIn
                : Reply(200, "{\"access_token\":\"access-2\",\"expires_in\":\"3600\",\"refresh_token\":\"refresh-2\"}"));
            var folder = NewFolder();
            var first = new ElleZoHost(server.Url, folder);

            Assert.Equal("access-1", (await first.ElleZo.Authenticate()).Token);
            // Returns the same token without opening a second dialog, so the first result is kept
            // and reused.
            Assert.Equal("access-1", (await first.ElleZo.Authenticate()).Token);
            Assert.Equal(1, first.Browser.DialogsOpened);
            // Single() also proves that only one request reached the server across both
            // Authenticate calls.
            Assert.Contains("client_id=client-1&platform=android&lang=en&rnd=", server.Requests.Single().Path);

            // A new host over the same folder reads the stored session. With
            // refreshOnEachSilentAuthentication set, it refreshes that session instead of
            // returning access-1.
            var restarted = new ElleZoHost(server.Url, folder, refreshOnEachSilentAuthentication: true);
            Assert.Equal("access-2", (await restarted.ElleZo.Authenticate()).Token);
            Assert.Equal(0, restarted.Browser.DialogsOpened);
            var refresh = server.Requests.Last();
            Assert.Equal("POST", refresh.Method);
            Assert.Equal("/token?grant_type=refresh_token&client_id=client-1&refresh_token=refresh-1", refresh.Path);
            // The refresh token from the refresh reply replaces the stored refresh-1.
            Assert.Contains("refresh-2", File.ReadAllText(restarted.SessionFile));

            await restarted.ElleZo.Logout();
            Assert.False(File.Exists(restarted.SessionFile));
        }

        [Fact]
        public async Task ARefreshTokenWithReservedCharactersReachesTheServerEscaped()
        {
            using var server = new TestServer(r => r.Path.StartsWith("/widget?")
                ? WidgetResult("AUTHENTICATION_SUCCESS", "{\"access_token\":\"access-1\",\"refresh_token\":\"r+1/2&x=\",\"expires_in\":3600}")
                : Reply(200, "{\"access_token\":\"access-2\",\"expires_in\":\"3600\",\"refresh_token\":\"refresh-2\"}"));
            var folder = NewFolder();
            await new ElleZoHost(server.Url, folder).ElleZo.Authenticate();

            await new ElleZoHost(server.Url, folder, refreshOnEachSilentAuthentication: true).ElleZo.Authenticate();

            // The stored refresh token r+1/2&x= arrives percent-encoded: + becomes %2B, / becomes
            // %2F, & becomes %26 and = becomes %3D. It therefore cannot split into extra query
            // parameters.
            Assert.Equal("/token?grant_type=refresh_token&client_id=client-1&refresh_token=r%2B1%2F2%26x%3D", server.Requests.Last().Path);
        }

        [Fact]
        public async Task RefreshOutageKeepsTheSessionAndABanRemovesIt()
        {
            // The lambda captures refreshReply, so reassigning it later changes the server's
            // answer without a new server.
            var refreshReply = Reply(503, "");
            using var server = new TestServer(r => r.Path.StartsWith("/widget?") ? SignedIn : refreshReply);
            var folder = NewFolder();
            await new ElleZoHost(server.Url, folder).ElleZo.Authenticate();

            var host = new ElleZoHost(server.Url, folder, refreshOnEachSilentAuthentication: true);
            // A 503 on refresh is not an error here: the stored access-1 is returned and the
            // session is kept.
            Assert.Equal("access-1", (await host.ElleZo.Authenticate()).Token);

            refreshReply = Reply(400, "{\"error\":\"account_banned\",\"error_description\":\"banned\"}");
            // A 400 whose error is account_banned becomes ElleZoExitCodeException with code
            // ACCOUNT_BANNED. The session file is deleted and no dialog opens.
            var banned = await Assert.ThrowsAsync<ElleZoExitCodeException>(() => host.ElleZo.Authenticate());
            Assert.Equal("ACCOUNT_BANNED", banned.Code);
            Assert.False(File.Exists(host.SessionFile));
            Assert.Equal(0, host.Browser.DialogsOpened);
        }

        [Fact]
        public async Task WidgetFailuresEndInTheirExceptionsAndStoreNothing()
        {
            var widgetReply = WidgetResult("USER_CANCELED", "bye");
            using var server = new TestServer(r => widgetReply);
            var host = new ElleZoHost(server.Url, NewFolder());

            // The USER_CANCELED exit code becomes ElleZoUserCanceledException, and the redirect's
            // message becomes the exception message.
            Assert.Equal("bye", (await Assert.ThrowsAsync<ElleZoUserCanceledException>(() => host.ElleZo.Authenticate())).Message);

            widgetReply = WidgetResult("ACCOUNT_BANNED", "banned");
            Assert.Equal("ACCOUNT_BANNED", (await Assert.ThrowsAsync<ElleZoExitCodeException>(() => host.ElleZo.Authenticate())).Code);

            widgetReply = Reply(500, "");
            await Assert.ThrowsAsync<ElleZoWidgetOpenException>(() => host.ElleZo.Authenticate());

            // A 200 HTML page with no redirect is treated as the user cancelling.
            widgetReply = Reply(200, "<html>sign in</html>", "Content-Type: text/html");
            await Assert.ThrowsAsync<ElleZoUserCanceledException>(() => host.ElleZo.Authenticate());

            widgetReply = WidgetResult("AUTHENTICATION_SUCCESS", "not json");
            // xUnit's ThrowsAsync matches the exact type, so a success code with a message that is
            // not JSON throws the base ElleZoException, not a subclass.
            await Assert.ThrowsAsync<ElleZoException>(() => host.ElleZo.Authenticate());

            Assert.False(File.Exists(host.SessionFile));
        }
    }
}
