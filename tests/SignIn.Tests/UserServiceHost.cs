/*
 * Builds the full user service for tests over a given server url and folder. One JsonDtoFormatter,
 * one HTTP service and one persistent storage are shared by all the APIs and providers.
 * Construction goes in dependency order: authorization context, login API, consents and refresh
 * strategy, then an authorized HTTP decorator wrapping the plain HTTP service, then device
 * context, installation tokens, registration, login flow and the facade. Two hosts over one folder
 * share stored state. Public fields expose the pieces that tests assert on, and observers record
 * session tokens and the tracking outcome.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using ClientLibraries.Common.Logger;
using ClientLibraries.Common.PersistentStorage;
using ClientLibraries.Common.TimeZoneFormatter;
using Http.Tests;
using SecureStorage.Android;
using Telrania.Http;
using Telrania.Serialization.NewtonsoftJson;
using UserService;
using UserService.API.InstallationTrackingService;
using UserService.API.Login;
using UserService.API.Login.ConsentService;
using UserService.API.Registration.External;
using UserService.API.Registration.Standalone;
using UserService.Authentication;
using UserService.Authentication.Android;
using UserService.Authenticators;
using UserService.Authorization;
using UserService.Connect;
using UserService.InstallationTracking;
using UserService.Login;
using UserService.Login.Consents;
using UserService.Login.Consents.Models;
using UserService.Login.LoginOverRegistration;
using UserService.Login.LoginOverRegistration.Registration;
using UserService.Login.RefreshLastSession;
using UserService.Logout;
using UserService.Observers;
using UserService.Registration.External;
using UserService.Registration.Standalone.Android;

namespace SignIn.Tests
{
    /// <summary>
    /// The user service put together as the Android user-service registrations do, with its base
    /// url (the setting) pointing at the test's server and its files in a folder of its own.
    /// </summary>
    public sealed class UserServiceHost
    {
        /// <summary>
        /// The client type the tests pass to InstallationTokenOrDeviceId and FacebookAccessToken.
        /// </summary>
        public const string ClientType = "android";

        /// <summary>
        /// Exposed so tests can call IsLoggedIn after failures.
        /// </summary>
        public readonly AuthorizationContextProvider Authorization;
        /// <summary>
        /// Exposed so tests can read the installation token stored after registration.
        /// </summary>
        public readonly InstallationTokenProvider InstallationTokens;
        public readonly UserServiceFacade Facade;
        public readonly RegistrationFacade Registration = new RegistrationFacade();
        /// <summary>
        /// Every session token the facade reports through SessionTokenUpdated, in order. It is
        /// filled by the handler attached at the end of the constructor.
        /// </summary>
        public readonly List<string> SessionTokens = new List<string>();
        /// <summary>Completes with null when the login was tracked, or with the tracking error.</summary>
        public readonly TaskCompletionSource<Exception> Tracked = new TaskCompletionSource<Exception>();

        /// <summary>
        /// consentData answers required consents. When it is null, a callback returning an empty
        /// dictionary is used.
        /// </summary>
        public UserServiceHost(string serverUrl, string folder,
            Func<bool, Consent, CancellationToken, Task<IDictionary<string, object>>> consentData = null)
        {
            // The folder is created here because NewFolder only builds a path.
            Directory.CreateDirectory(folder);
            var formatter = new JsonDtoFormatter();
            var http = new NetHttpServiceBuilder().Build();
            ILogger logger = new XLogAdapter();
            var storage = new NetFrameworkPersistentStorage(folder, formatter);
            // The tests look for a file named authorization in the folder and a sessionToken
            // request header, matching two of these names.
            var config = new UserServiceConfig("authorization", "device-guid", "sessionToken");
            var clientInfo = new ClientInfo("appsflyer-1")
            {
                ClientVersion = "1.0", ClientLanguage = "en", ContainerType = "native", PlatformType = "android", MarketType = "google"
            };
            var timeZone = new StandardTimeZoneFormatter();

            Authorization = new AuthorizationContextProvider(storage, config, logger);
            var loginApi = new LoginServiceApi(serverUrl, http, formatter);
            var consents = new UserConsentManager(new ConsentServiceApi(serverUrl, http, formatter),
                new UserInfoProvider(consentData ?? ((first, consent, token) => Task.FromResult<IDictionary<string, object>>(new Dictionary<string, object>()))),
                new UserConsentModelValidator());
            // The same refresh strategy goes to both the authorization facade and the login flow,
            // so relogin and session renewal share it.
            var refresh = new RefreshLastSessionStrategy(loginApi, clientInfo, logger, timeZone, Authorization, consents);
            var authorizationFacade = new AuthorizationFacade(Authorization, refresh);
            // The user-info API and both registration APIs get this decorated service. The login,
            // consent and tracking APIs get the plain one.
            var authorizedHttp = new AuthorizedHttpServiceDecorator(http, authorizationFacade);

            // TestDevice implements both device interfaces, so new instances fill both of those
            // parameters.
            var device = new AndroidAuthenticationContextProvider(new DeviceGuidProvider(storage, config, logger), new TestDevice(), new TestDevice(), logger);
            // Installation tokens are kept in secure storage under the same folder, so a restarted
            // host would see them too.
            InstallationTokens = new InstallationTokenProvider(new SharedPreferencesSecureStorage(Application.Context, folder), logger);
            var registration = Registration;
            // Registers the Android strategy for InstallationTokenOrDeviceId, so LoginAsync with
            // that authenticator goes through this registration API.
            registration.SetRegistrationStrategy<InstallationTokenOrDeviceId>(new AndroidUserRegistrationStrategy(
                new MobileUserRegistrationServiceApi(serverUrl, authorizedHttp, http, formatter), device, InstallationTokens));

            var loginFlow = new DefaultLoginFlow(refresh,
                new LoginOverRegistrationStrategy(loginApi, registration, clientInfo, timeZone, Authorization, consents),
                new TrackAndroidLogin(new InstallationTrackingServiceApi(serverUrl, http, formatter), clientInfo, Authorization, device, timeZone),
                Authorization,
                new DefaultInstallationTrackingObserver(e => Tracked.TrySetResult(e), () => Tracked.TrySetResult(null)),
                logger);
            Facade = new UserServiceFacade(Authorization, new UserInfoServiceApi(serverUrl, authorizedHttp, formatter), loginFlow,
                new DefaultConnectFlow(registration, loginFlow, Authorization), new DefaultLogoutFlow(Authorization, registration),
                new ExternalConnectStrategy(new ExternalUserRegistrationApiService(serverUrl, authorizedHttp, http, formatter)), authorizationFacade);
            // Attached last, so only tokens reported after construction are recorded.
            Facade.SessionTokenUpdated += SessionTokens.Add;
        }

        /// <summary>
        /// Each call gives a new unique temp path. The N format writes the Guid as 32 hex digits
        /// without hyphens.
        /// </summary>
        public static string NewFolder() => Path.Combine(Path.GetTempPath(), "signin-" + Guid.NewGuid().ToString("N"));

        /// <summary>A raw HTTP answer with the given extra header lines.</summary>
        public static string Reply(int status, string body, params string[] headers)
        {
            // TestServer.Reply gives status and body. The extra headers are spliced in just before
            // the blank line that ends the header block.
            var reply = TestServer.Reply(status, body);
            var end = reply.IndexOf("\r\n\r\n", StringComparison.Ordinal);
            // With headers A: 1 and B: 2, the result is head, \r\nA: 1\r\nB: 2, then \r\n\r\n and
            // the body. With no headers the reply is returned unchanged.
            return headers.Length == 0 ? reply : reply.Substring(0, end) + "\r\n" + string.Join("\r\n", headers) + reply.Substring(end);
        }

        /// <summary>
        /// The error body carries the code, a fixed message refused and incidentId i- plus the
        /// code. For example, Error(400, "10108") has incidentId i-10108, which one test checks.
        /// </summary>
        public static string Error(int status, string code) =>
            Reply(status, "{\"code\":\"" + code + "\",\"message\":\"refused\",\"incidentId\":\"i-" + code + "\"}");

        /// <summary>The device the tests run on, as the platform's device-info and advertising-id providers report it.</summary>
        private sealed class TestDevice : IAndroidDeviceInfoProvider, IAdvertisingIdProvider
        {
            public string GetManufacturer() => "maker";
            public string GetModel() => "model";
            public string GetName() => "device";
            public string GetOsName() => "Android";
            public string GetOsVersion() => "14";
            public string GetCarrier() => "carrier";
            public string GetOpenUdid() => "open-udid";
            public bool IsWifiNetwork() => true;
            public string GetAndroidId() => "android-id-1";
            public Task<string> GetAdvertisingIdAsync() => Task.FromResult("ad-id-1");
        }
    }
}
