/*
 * Runs the user service from UserServiceHost end to end against a TestServer whose lambda routes
 * by exact request path. Sign-in runs as registration, login, installation tracking and a
 * user-info call. Other tests cover restarts that refresh the stored session, renewal after a 401,
 * required consents, and how server error codes become exceptions. Replies kept in local variables
 * are captured by the lambdas and reassigned between calls to change the server's answer. The last
 * two tests build the web authorization context and the Facebook registration strategy directly,
 * without the host.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ClientLibraries.Common.Logger;
using ClientLibraries.Common.PersistentStorage;
using Http.Tests;
using Melretix.Api.Exceptions;
using Melretix.Api.Http;
using Telrania.Http;
using Telrania.Serialization.NewtonsoftJson;
using UserService;
using UserService.API;
using UserService.API.Exceptions;
using UserService.API.Exceptions.Token;
using UserService.API.Registration.Facebook;
using UserService.API.Registration.Facebook.Exceptions;
using UserService.Authenticators;
using UserService.Authorization;
using UserService.Registration.Facebook;
using UserService.Registration.Facebook.AccessToken;
using static SignIn.Tests.UserServiceHost;

namespace SignIn.Tests
{
    public class UserServiceTests
    {
        /// <summary>
        /// The exact paths the host's APIs call. Routing compares them with ==, so any query string
        /// would miss the route.
        /// </summary>
        private const string Register = "/mobile-user-registration-service/migration/registration/android";
        private const string Login = "/login-service/v2/login/mobile";
        private const string Refresh = "/login-service/v2/refresh/mobile";
        private const string Track = "/login-tracking-service/public/v2/track/android";
        private const string Me = "/login-service/me";

        /// <summary>
        /// A registration reply with a login token, which the following login must send, and an
        /// installation token to be stored.
        /// </summary>
        private static readonly string Registered = Reply(200, "{\"loginToken\":\"login-1\",\"firstRegistration\":true,\"installationToken\":\"install-1\"}");

        /// <summary>
        /// Session(n) gives session-n and refresh-n plus the two TTL headers. For example,
        /// Session(2) yields session-2 and refresh-2.
        /// </summary>
        private static string Session(int n) =>
            Reply(200, "{\"sessionToken\":\"session-" + n + "\",\"refreshToken\":\"refresh-" + n + "\"}", "X-SessionToken-Ttl: 3600", "X-RefreshToken-Ttl: 86400");

        private static readonly CancellationToken None = CancellationToken.None;

        [Fact]
        public async Task SignInRegistersLogsInTracksTheInstallationAndReadsTheUser()
        {
            // Unknown paths get 404, so an unexpected extra call fails the sign-in.
            using var server = new TestServer(r => r.Path switch
            {
                Register => Registered,
                Login => Session(1),
                Track => Reply(200, ""),
                Me => Reply(200, "{\"userId\":\"user-1\"}"),
                _ => Reply(404, "")
            });
            var host = new UserServiceHost(server.Url, NewFolder());

            // With this authenticator the login flow registers, logs in with the login token and
            // tracks the installation.
            Assert.True(await host.Facade.LoginAsync(new InstallationTokenOrDeviceId(ClientType), None));

            Assert.Equal(new[] { "session-1" }, host.SessionTokens);
            Assert.Equal("install-1", await host.InstallationTokens.GetInstallationToken());
            // Tracked completes with null on success. WaitAsync fails the test with a
            // TimeoutException if tracking reports nothing within 10 seconds.
            Assert.Null(await host.Tracked.Task.WaitAsync(TimeSpan.FromSeconds(10)));
            Assert.Equal("user-1", (await host.Facade.GetUserInfoAsync(None)).userId);

            var requests = server.Requests.ToArray();
            Assert.Contains("\"androidId\":\"android-id-1\"", requests.Single(r => r.Path == Register).Body);
            Assert.Contains("\"loginToken\":\"login-1\"", requests.Single(r => r.Path == Login).Body);
            var tracking = requests.Single(r => r.Path == Track).Body;
            Assert.Contains("\"idForAdvertiser\":\"ad-id-1\"", tracking);
            Assert.Contains("\"clientType\":\"android\"", tracking);
            // The user-info call carries the current session token in a sessionToken header.
            Assert.Equal("session-1", requests.Single(r => r.Path == Me).Headers["sessionToken"]);
        }

        [Fact]
        public async Task RestartedClientRefreshesItsStoredSessionAndABanRemovesIt()
        {
            var refreshReply = Session(2);
            using var server = new TestServer(r => r.Path switch
            {
                Register => Registered,
                Login => Session(1),
                Refresh => refreshReply,
                _ => Reply(200, "")
            });
            var folder = NewFolder();
            // The first host logs in and stores session-1 and refresh-1 in the folder.
            await new UserServiceHost(server.Url, folder).Facade.LoginAsync(new InstallationTokenOrDeviceId(ClientType), None);

            var restarted = new UserServiceHost(server.Url, folder);
            // The restarted host sends the stored refresh-1 and receives session-2. Its
            // SessionTokens holds only session-2, because the login happened on the other host.
            await restarted.Facade.ReloginAsync(None);
            Assert.Equal(new[] { "session-2" }, restarted.SessionTokens);
            Assert.Contains("\"refreshToken\":\"refresh-1\"", server.Requests.Single(r => r.Path == Refresh).Body);

            // The server now refuses the refresh with code 10102.
            refreshReply = Error(403, "10102");
            // A third host's relogin meets the 403 with code 10102, throws UserIsBannedException
            // and deletes the stored authorization file.
            await Assert.ThrowsAsync<UserIsBannedException>(() => new UserServiceHost(server.Url, folder).Facade.ReloginAsync(None));
            Assert.False(File.Exists(Path.Combine(folder, "authorization")));
        }

        [Fact]
        public async Task ExpiredLoginTokenRestartsRegistrationTwiceThenGivesUp()
        {
            // Every login answers 401 with code 10101, while registration keeps succeeding.
            using var server = new TestServer(r => r.Path == Register ? Registered : Error(401, "10101"));
            var host = new UserServiceHost(server.Url, NewFolder());

            await Assert.ThrowsAsync<LoginTokenExpiredException>(() => host.Facade.LoginAsync(new InstallationTokenOrDeviceId(ClientType), None));

            // Three registrations are expected: the first plus two restarts, after which
            // LoginTokenExpiredException reaches the caller.
            Assert.Equal(3, server.Requests.Count(r => r.Path == Register));
            Assert.False(host.Authorization.IsLoggedIn());
        }

        [Fact]
        public async Task RefusedLoginEndsInTheExceptionOfItsErrorResponse()
        {
            var loginReply = Error(400, "10108");
            using var server = new TestServer(r => r.Path == Register ? Registered : loginReply);
            var host = new UserServiceHost(server.Url, NewFolder());
            var authenticator = new InstallationTokenOrDeviceId(ClientType);

            // Code 10108 maps to UnsupportedClientVersionException, which keeps the response's
            // incidentId.
            var unsupported = await Assert.ThrowsAsync<UnsupportedClientVersionException>(() => host.Facade.LoginAsync(authenticator, None));
            Assert.Equal("i-10108", unsupported.IncidentId);

            loginReply = Error(400, "55555");
            // An unmapped code throws exactly UserServiceApiException, because xUnit matches the
            // exact type. Its ErrorCode is the raw code 55555.
            var unknown = await Assert.ThrowsAsync<UserServiceApiException>(() => host.Facade.LoginAsync(authenticator, None));
            Assert.Equal("55555", unknown.ErrorCode);

            loginReply = Reply(502, "<html>bad gateway</html>");
            // A body that is not JSON cannot be read as an error response, so it throws
            // ApiResponseException rather than a user-service exception.
            var unreadable = await Assert.ThrowsAsync<ApiResponseException>(() => host.Facade.LoginAsync(authenticator, None));
            Assert.IsNotAssignableFrom<UserServiceApiException>(unreadable);
            Assert.False(host.Authorization.IsLoggedIn());
        }

        [Fact]
        public async Task RequiredConsentIsAnsweredThenTheLoginIsRepeated()
        {
            // Counts logins. The first gets 403 with code 10116 and the second gets a session.
            var logins = 0;
            using var server = new TestServer(r => r.Path switch
            {
                Register => Registered,
                Login => ++logins == 1 ? Error(403, "10116") : Session(1),
                "/consents/public/" => Reply(200, "{\"consents\":[{\"consent\":\"marketing\",\"status\":\"accepted\",\"priority\":5},"
                    + "{\"consent\":\"age-check\",\"status\":\"REQUIRED\",\"priority\":1,\"versionId\":2,\"parameters\":[{\"name\":\"age\",\"type\":\"int\"}]}]}"),
                "/consents/public/age-check" => Reply(200, ""),
                _ => Reply(200, "")
            });
            var askedFirst = new List<bool>();
            // The callback records the first flag it is given and answers age 30.
            var host = new UserServiceHost(server.Url, NewFolder(), (first, consent, token) =>
            {
                askedFirst.Add(first);
                return Task.FromResult<IDictionary<string, object>>(new Dictionary<string, object> { { "age", 30 } });
            });

            Assert.True(await host.Facade.LoginAsync(new InstallationTokenOrDeviceId(ClientType), None));

            // Only the REQUIRED consent reaches the callback, once, with first set to true.
            Assert.Equal(new[] { true }, askedFirst);
            var answer = server.Requests.Single(r => r.Path == "/consents/public/age-check").Body;
            Assert.Contains("\"age\":30", answer);
            Assert.Contains("\"versionId\":2", answer);
            // The posted answer carries the given age, the consent's versionId and the login token
            // from registration.
            Assert.Contains("\"loginToken\":\"login-1\"", answer);
            // After the consent is answered, the login is repeated once and succeeds.
            Assert.Equal(2, logins);
            Assert.Equal(new[] { "session-1" }, host.SessionTokens);
        }

        [Fact]
        public async Task ExpiredSessionTokenIsRenewedOnceWhenTheServerAnswers401()
        {
            using var server = new TestServer(r => r.Path switch
            {
                Register => Registered,
                Login => Session(1),
                Refresh => Session(2),
                Me => r.Headers["sessionToken"] == "session-2" ? Reply(200, "{\"userId\":\"user-1\"}") : Reply(401, ""),
                _ => Reply(200, "")
            });
            var host = new UserServiceHost(server.Url, NewFolder());
            await host.Facade.LoginAsync(new InstallationTokenOrDeviceId(ClientType), None);

            Assert.Equal("user-1", (await host.Facade.GetUserInfoAsync(None)).userId);

            // Exactly two user-info requests are made: one with session-1 and one retry after a
            // single refresh gave session-2.
            Assert.Equal(new[] { "session-1", "session-2" }, server.Requests.Where(r => r.Path == Me).Select(r => r.Headers["sessionToken"]));
            Assert.Equal(new[] { "session-1", "session-2" }, host.SessionTokens);
        }

        [Fact]
        public async Task GuardedCallsNeedASignedInUser()
        {
            // The closed-port url means no server answers. The call is refused because nobody is
            // signed in.
            var host = new UserServiceHost(TestServer.ClosedPortUrl(), NewFolder());

            await Assert.ThrowsAsync<InvalidOperationException>(() => host.Facade.GetUserInfoAsync(None));
        }

        [Fact]
        public void RestartedWebClientIsLoggedInWithItsStoredContext()
        {
            var folder = NewFolder();
            Directory.CreateDirectory(folder);
            var storage = new NetFrameworkPersistentStorage(folder, new JsonDtoFormatter());
            var config = new UserServiceConfig("authorization", "device-guid", "sessionToken");
            // Stores a web context for user 7 in the folder's storage.
            new WebAuthorizationContextProvider(storage, config, new XLogAdapter()).CreateContext(7, "web", null, null);

            // A new provider over the same storage reads the stored context and reports logged in.
            Assert.True(new WebAuthorizationContextProvider(storage, config, new XLogAdapter()).IsLoggedIn());
        }

        [Fact]
        public async Task FacebookRegistrationRetriesItsRetryableErrorsAndGivesUpAsWritten()
        {
            var replies = new Queue<string>();
            // Replies come from the queue in order. Once the queue is empty, every request gets a
            // 500 with an empty body.
            using var server = new TestServer(r => replies.Count > 0 ? replies.Dequeue() : Reply(500, ""));
            var http = new NetHttpServiceBuilder().Build();
            var strategy = new FacebookAccessTokenRegistrationStrategyExecutionPolicyDecorator(
                new FacebookAccessTokenRegistrationStrategy(new FacebookUserRegistrationServiceApi(server.Url, http, http, new JsonDtoFormatter()),
                    new FacebookRegistrationModuleConfig { ApplicationName = "slots" }),
                new ProgressiveDelayRetryPolicy(maxRetriesCount: 2, delayBaselineMs: 1));
            var authenticator = new FacebookAccessToken(ClientType, "fb-token");

            replies.Enqueue(Error(500, "20100"));
            replies.Enqueue(Error(500, "10103"));
            replies.Enqueue(Reply(200, "{\"loginToken\":\"fb-login\",\"firstRegistration\":false}"));
            // Codes 20100 and 10103 are retried, and the third attempt succeeds, so three requests
            // are made.
            Assert.Equal("fb-login", (await strategy.RegisterAsync(authenticator, None)).LoginToken);
            Assert.Equal(3, server.Requests.Count);
            Assert.All(server.Requests, r => Assert.Equal("/facebook-user-registration-service/registration/slots/accesstoken", r.Path));

            // Four 20100 errors are queued, but only three are used: one attempt plus two retries.
            foreach (var _ in Enumerable.Range(0, 4))
            {
                replies.Enqueue(Error(500, "20100"));
            }

            // The count goes from 3 to 6 before RetryableFacebookErrorException is thrown.
            await Assert.ThrowsAsync<RetryableFacebookErrorException>(() => strategy.RegisterAsync(authenticator, None));
            Assert.Equal(6, server.Requests.Count);
            // Drops the unused fourth reply so the next test step starts clean.
            replies.Clear();

            replies.Enqueue(Error(403, "10102"));
            // Code 10102 is not retried: UserBlockedException comes after a single request, so the
            // count is 7.
            await Assert.ThrowsAsync<UserBlockedException>(() => strategy.RegisterAsync(authenticator, None));
            Assert.Equal(7, server.Requests.Count);
        }
    }
}
