using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using SignIn.Tests;
using Slots.Common.Config;
using StandIns;
using Telrania.Http;
using Telrania.Serialization.NewtonsoftJson;
using UserService.API.Registration.ElleZo;
using UserService.Authenticators;
using UserService.Registration.ElleZo;

namespace Servers.Tests
{
    public class SignInTests
    {
        [Fact]
        public async Task TheFacadeSignsInAsAGuestAtTheConfiguredUserServiceAndARestartedClientRefreshesItsSession()
        {
            var folder = UserServiceHost.NewFolder();
            await using var servers = await StandInServers.StartAsync(0, folder);
            var server = servers.UserService;
            using var http = new HttpClient();
            // The config is parsed for StandInServers.Stage and supplies the url read below.
            var config = new DynamicConfig(JObject.Parse(await http.GetStringAsync(servers.ConfigUrl)), StandInServers.Stage);
            var url = config.GetValue<string>("servers:user_service_url");
            var host = new UserServiceHost(url, folder);

            Assert.True(await host.Facade.LoginAsync(new InstallationTokenOrDeviceId(UserServiceHost.ClientType), CancellationToken.None));
            // Tracked must complete, with null, within ten seconds. The server then holds exactly
            // one tracked login.
            Assert.Null(await host.Tracked.Task.WaitAsync(TimeSpan.FromSeconds(10)));
            var user = await host.Facade.GetUserInfoAsync(CancellationToken.None);
            // Guest ids are expected to start with "user-".
            Assert.StartsWith("user-", user.userId);
            Assert.Single(server.TrackedLogins);

            // A new host on the same folder starts from what the first host stored there.
            var restarted = new UserServiceHost(url, folder);
            await restarted.Facade.ReloginAsync(CancellationToken.None);
            // The restarted host has exactly one session token, and it differs from the first
            // host's, so relogin issued a fresh one.
            Assert.NotEqual(host.SessionTokens[0], Assert.Single(restarted.SessionTokens));
            // The user id is unchanged across the restart.
            Assert.Equal(user.userId, (await restarted.Facade.GetUserInfoAsync(CancellationToken.None)).userId);
        }

        [Fact]
        public async Task ARequiredConsentIsAnsweredWithItsParametersBeforeTheLogin()
        {
            await using var server = await UserServiceServer.StartAsync(0);
            // The server requires "terms" with 2 and one parameter, "age" of type int.
            server.RequireConsent("terms", 2, ("age", "int"));
            var asked = new List<string>();
            // The callback records the consent type, marked "first" when its flag is set, and
            // answers age 30 for the required parameter.
            var host = new UserServiceHost(server.Url, UserServiceHost.NewFolder(), (first, consent, token) =>
            {
                asked.Add(consent.ConsentType + (first ? " first" : ""));
                return Task.FromResult<IDictionary<string, object>>(new Dictionary<string, object> { ["age"] = 30 });
            });

            Assert.True(await host.Facade.LoginAsync(new InstallationTokenOrDeviceId(UserServiceHost.ClientType), CancellationToken.None));

            // The consent is asked exactly once, on the first request.
            Assert.Equal(new[] { "terms first" }, asked);
            // A single session token after answering shows the login went through once.
            Assert.Single(host.SessionTokens);
        }

        [Fact]
        public async Task TheElleZoWidgetSignsInARestartedClientRefreshesAndTheAccountRegistersWithTheUserService()
        {
            var folder = UserServiceHost.NewFolder();
            await using var servers = await StandInServers.StartAsync(0, folder);
            // The first widget sign-in stores its session under the shared folder.
            var first = await new ElleZoHost(servers.ElleZo.Url, folder).ElleZo.Authenticate();

            // With refresh on each silent authentication, the restart must produce a new token
            // without opening any dialog, as checked below.
            var restarted = new ElleZoHost(servers.ElleZo.Url, folder, refreshOnEachSilentAuthentication: true);
            var refreshed = await restarted.ElleZo.Authenticate();
            Assert.NotEqual(first.Token, refreshed.Token);
            Assert.Equal(0, restarted.Browser.DialogsOpened);
            // The refreshed token must be in the session file under the folder.
            Assert.Contains(refreshed.Token, File.ReadAllText(restarted.SessionFile));

            var user = new UserServiceHost(servers.UserService.Url, folder);
            var http = new NetHttpServiceBuilder().Build();
            // Registration for ElleZoAccessToken goes to the user service url, with the same HTTP
            // service given for both of its HTTP arguments.
            user.Registration.SetRegistrationStrategy<ElleZoAccessToken>(new ElleZoRegistrationStrategy(
                new OneUserRegistrationServiceApi(servers.UserService.Url, http, http, new JsonDtoFormatter())));
            Assert.True(await user.Facade.LoginAsync(new ElleZoAccessToken(UserServiceHost.ClientType, refreshed.Token), CancellationToken.None));
            // credentialType must show that the account signed in through the widget.
            Assert.Equal("ellezo", (await user.Facade.GetUserInfoAsync(CancellationToken.None)).credentialType);
        }
    }
}
