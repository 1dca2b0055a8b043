using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Autofac;
using BrivaRix.Android;
using BrivaRix.Android.CompositionModules;
using BrivaRix.AutomationTests;
using Evtero;
using Evtero.Platform;
using Evtero.Platform.Null;
using Newtonsoft.Json.Linq;
using RemoteResources;
using Slots.Common.RemoteResource.Machines.Model;
using SecureStorage;
using Slots.Common.DeviceInfo;
using SecureStorage.Android;
using Slots.Android;
using StandIns;
using UserService;
using UserService.Registration;
using UserService.Registration.Standalone.Android;
using XLog;
using XLog.Categories;
using XLog.Formatters;
using ZALVETIA.Common.Bootstrapper;
using ZALVETIA.Common.Model.Plugins;
using ZALVETIA.Common.Utils;

// The tests share one stand-in device (its preferences, looper and the app's process-wide state),
// as one device runs one app at a time: they run one after another.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace App.Tests
{
    public class StartTests
    {
        /// <summary>The early part of the start on the test's machine: its folders, no log targets of its own.</summary>
        private sealed class HostEarlyBootstrapper : EarlyBootstrapper
        {
            public HostEarlyBootstrapper(Activity activity, IPlatform platform)
                : base(new AndroidGoogleLantavexDeviceInfo(activity, platform), SettingsStorage.GetStorage(activity), false)
            {
            }

            public override Func<HttpClient> EarlyHttpClientFactory => () => new HttpClient();

            public override Action KillApp => () => { };

            public override string GetGameDir() => System.IO.Path.GetTempPath();

            public override string GetKeyValueStoragePath() => System.IO.Path.GetTempPath();

            public override string GetRemoteResourcesDir() => System.IO.Path.GetTempPath();

            public override string GetLogDir() => System.IO.Path.GetTempPath();

            protected override void PlatformToolsInitialize()
            {
            }

            protected override IEnumerable<Target> GetPlatformLogTargets(IFormatter formatter, string pathLog, ICategoryFormatter categoryFormatter) => Array.Empty<Target>();
        }

        private sealed class HostBootstrapper : BootstrapperBase
        {
            public HostBootstrapper(EarlyBootstrapper earlyBootstrapper) : base(earlyBootstrapper)
            {
            }

            protected override PlatformType GetPlatformType() => PlatformType.Android;

            /// <summary>The device's secure storage and context, as the Android bootstrapper registers them.</summary>
            protected override void RegisterPlatformServices(ContainerBuilder builder, Game game)
            {
                base.RegisterPlatformServices(builder, game);
                builder.RegisterInstance(Activity).As<Context>().ExternallyOwned();
                builder.RegisterType<SharedPreferencesSecureStorage>().As<ISecureStorage>().ExternallyOwned();
            }

            /// <summary>The program's modules and the Android user service's, as the Android bootstrapper adds it.</summary>
            protected override void RegisterPlatformModules(ContainerBuilder builder, BrivaRixGame game)
            {
                base.RegisterPlatformModules(builder, game);
                builder.RegisterModule(new AndroidUserServiceModule(Activity));
            }

            /// <summary>The registration strategies set on the user service, as the Android bootstrapper does.</summary>
            protected override void CreateGlobalServices(IContainer container, BrivaRixGame game)
            {
                base.CreateGlobalServices(container, game);
                container.Resolve<StandaloneRegistrationModuleActivator<AndroidUserRegistrationStrategy, AndroidDeleteAccountStrategy>>();
            }

            public Activity Activity { get; set; }
        }

        private sealed class StayingExit : IApplicationExit
        {
            public Task<bool> PromptExit() => Task.FromResult(false);
        }

        internal static string NewFolder() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

        internal static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// The game on a thread of its own, as the activity starts it; the action runs once the game
        /// has initialized (and the container is built), as the activity's does.
        /// </summary>
        private static (BrivaRixGame, Thread, HostBootstrapper) StartGame(string configUrl, Action<BrivaRixGame, HostBootstrapper> initialized)
        {
            using var started = new ManualResetEventSlim();
            BrivaRixGame game = null;
            HostBootstrapper bootstrapper = null;
            Exception error = null;
            var thread = new Thread(() =>
            {
                var platform = new NullPlatform(new NullPlatformOptions { DisplayMode = new DisplayMode(800, 600, ScreenOrientation.Unsupported) });
                var activity = new Activity();
                var earlyBootstrapper = new HostEarlyBootstrapper(activity, platform) { DynamicConfigUrl = configUrl };
                earlyBootstrapper.Initialize(null);
                bootstrapper = new HostBootstrapper(earlyBootstrapper) { Activity = activity };
                game = new BrivaRixGame(platform, bootstrapper, new StayingExit());
                game.Initialized += () =>
                {
                    try
                    {
                        initialized(game, bootstrapper);
                    }
                    catch (Exception e)
                    {
                        error = e;
                    }

                    started.Set();
                };
                try
                {
                    game.Run();
                }
                catch (Exception e)
                {
                    error = e;
                    started.Set();
                }
            }) { IsBackground = true };
            thread.Start();
            Assert.True(started.Wait(TimeSpan.FromSeconds(30)));
            if (error != null)
                throw error;
            return (game, thread, bootstrapper);
        }

        [Fact]
        public async Task TheAutomationServerAnswersASceneQueryWhileTheGameRuns()
        {
            var port = FreePort();
            var testPlugin = new TestPluginServerWrapper();
            await using var servers = await StandInServers.StartAsync(0, NewFolder());
            var (game, thread, _) = StartGame(servers.ConfigUrl, (g, bootstrapper) =>
            {
                testPlugin.Initialize(g, bootstrapper.Container, HostingPlatform.Android, port);
                testPlugin.Start();
            });
            try
            {
                using var client = new HttpClient();
                var tree = JObject.Parse(await client.GetStringAsync($"http://127.0.0.1:{port}/scene/tree"));
                Assert.Equal("Game", (string)tree["type"]);
            }
            finally
            {
                testPlugin.Stop();
                game.Exit();
                thread.Join(TimeSpan.FromSeconds(5));
            }
        }

        /// <summary>The container that the activity's bootstrapper built, once the activity has set the
        /// initialized game going (its ANR monitoring is the last it starts); null before.</summary>
        internal static IContainer ContainerOf(Activity activity)
        {
            const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Instance;
            if (typeof(MainActivity).GetField("_anrMonitoringLifecycle", Hidden).GetValue(activity) == null)
                return null;
            return ((AndroidBootstrapper)typeof(MainActivity).GetProperty("Bootstrapper", Hidden).GetValue(activity)).Container;
        }

        [Fact]
        public async Task A_push_link_that_reopens_the_running_app_is_its_last_deep_link_and_its_parameters_are_told_once_a_push()
        {
            await using var servers = await StandInServers.StartAsync(0, NewFolder());
            var (activity, container) = await StartedApp.StartAsync(servers);
            try
            {
                var told = new List<IDictionary<string, string>>();
                container.Resolve<Slots.Common.RootEventAggregator>().DataReceived.Subscribe(told.Add);
                var link = new Intent(Intent.ActionView, Android.Net.Uri.Parse("brivarix://bonus?source=Appboy&cid=7"));

                // As the system hands the running activity a new intent, on the main thread, twice (the same push).
                var handed = new TaskCompletionSource();
                new Android.OS.Handler(Android.OS.Looper.MainLooper).Post(() =>
                {
                    for (var i = 0; i < 2; i++)
                        typeof(MainActivity).GetMethod("OnNewIntent", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(activity, new object[] { link });
                    handed.SetResult();
                });
                await handed.Task.WaitAsync(TimeSpan.FromSeconds(10));

                var lastLink = ((ZALVETIA.Common.DeepLinks.DeepLinkHandler)container.Resolve<Slots.Common.DeepLinks.IDeepLinkHandler>()).LastLink;
                Assert.Equal(("brivarix://bonus?source=Appboy&cid=7", Slots.Common.DeepLinks.DeepLinkSources.AppBoy), (lastLink.Url, lastLink.Source));
                Assert.Equal(2, told.Count);
                Assert.Equal("7", told[0]["cid"]);
                Assert.True(told[0].ContainsKey("mobile_push_key"));
                Assert.False(told[1].ContainsKey("mobile_push_key"));
            }
            finally
            {
                activity.Finish();
            }
        }

        [Fact]
        public async Task A_uri_extra_is_a_Braze_deep_link_and_a_browsable_link_a_Facebook_one()
        {
            await using var servers = await StandInServers.StartAsync(0, NewFolder());
            var (activity, container) = await StartedApp.StartAsync(servers);
            try
            {
                var braze = new Intent();
                braze.PutExtra("uri", "brivarix://store");
                var browsable = new Intent(Intent.ActionView, Android.Net.Uri.Parse("https://fb.me/brivarix")).AddCategory(Intent.CategoryBrowsable);
                var handler = (ZALVETIA.Common.DeepLinks.DeepLinkHandler)container.Resolve<Slots.Common.DeepLinks.IDeepLinkHandler>();
                foreach (var (intent, url, source) in new[] { (braze, "brivarix://store", Slots.Common.DeepLinks.DeepLinkSources.AppBoy),
                             (browsable, "https://fb.me/brivarix", Slots.Common.DeepLinks.DeepLinkSources.Facebook) })
                {
                    // As the system hands the running activity a new intent, on the main thread.
                    var handed = new TaskCompletionSource();
                    new Android.OS.Handler(Android.OS.Looper.MainLooper).Post(() =>
                    {
                        typeof(MainActivity).GetMethod("OnNewIntent", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(activity, new object[] { intent });
                        handed.SetResult();
                    });
                    await handed.Task.WaitAsync(TimeSpan.FromSeconds(10));
                    Assert.Equal((url, source), (handler.LastLink.Url, handler.LastLink.Source));
                }
            }
            finally
            {
                activity.Finish();
            }
        }

        [Fact]
        public async Task TheAppStartsFromItsManifestSignsInAsAGuestAndShowsTheLobby()
        {
            var resources = NewFolder();
            Directory.CreateDirectory(Path.Combine(resources, "bundles", "machine52"));
            File.WriteAllText(Path.Combine(resources, "bundles", "machine52", "icon.png"), "icon");
            // Machine 52's remote icon picture (a PNG of one pixel), where the config's icons path and cache id name it.
            Directory.CreateDirectory(Path.Combine(resources, "icons", "1"));
            File.WriteAllBytes(Path.Combine(resources, "icons", "1", "52.png"), Convert.FromBase64String(
                "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg=="));
            await using var servers = await StandInServers.StartAsync(0, resources, 51, 4, 52);
            var extras = new Android.OS.Bundle();
            extras.PutString("config_url", servers.ConfigUrl);
            var activity = ActivityThread.Main(extras);
            try
            {
                Assert.IsType<GoogleMainActivity>(activity);
                IContainer container = null;
                for (var i = 0; i < 300 && (container = ContainerOf(activity)) == null; i++)
                    await Task.Delay(100);
                Assert.NotNull(container);

                // The start signs the guest in, then reads the game server's games info.
                var bootstrapper = (AndroidBootstrapper)typeof(MainActivity).GetProperty("Bootstrapper", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(activity);
                Assert.True(bootstrapper.Started.Wait(TimeSpan.FromSeconds(30)));
                Assert.Equal(new[] { 51, 4, 52 }, container.Resolve<IPluginsManager>().Games.Select(g => g.gameSubTypeId));
                Assert.StartsWith("user-", (await container.Resolve<IUserServiceFacade>().GetUserInfoAsync(CancellationToken.None)).userId);
                // The sign-in's login tracking carries the install's AppsFlyer id.
                var appsFlyerId = Com.Appsflyer.AppsFlyerLib.Instance.GetAppsFlyerUID(activity);
                Assert.Contains(servers.UserService.TrackedLogins, login => login.EndsWith(":" + appsFlyerId));
                // The machines' remote files are read from the remote resources server's list.
                Assert.Equal("machine52.zip", Assert.Single(container.Resolve<IRemoteResourceProvider<int, RemoteMachineResource>>().GetRemoteResources(1)).FileName);
                // Then it shows the lobby's screen on the game, from its placeholder scene in base.apk's assets.
                Assert.Contains(bootstrapper.Lobby, container.Resolve<Game>().Children);
                // The running game, which the lobby's inner popups stand on, is the app's.
                Assert.Same(container.Resolve<Game>(), ZALVETIA.Common.Model.Utils.Static.Game);
                // The lobby's controller puts the machines' icons in its all-slots row, which scrolls.
                Assert.NotNull(bootstrapper.Lobby.AllSlotsScrollArea);
                // Its rows' viewport is the game view's width, and follows it as the view is sized anew (the device turned).
                var allSlots = (ZALVETIA.Common.UI.UserInterface.LobbyCustomization.ScrollArea.LobbyCenterScrollArea)bootstrapper.Lobby.AllSlotsScrollArea;
                Assert.Equal(1920, allSlots.ViewportSize.Width);
                ((Android.Views.SurfaceView)container.Resolve<Game>().Platform.GameView).Holder.SetFixedSize(1080, 1920);
                for (var i = 0; i < 100 && allSlots.ViewportSize.Width != 1080; i++)
                    await Task.Delay(100);
                Assert.Equal(1080, allSlots.ViewportSize.Width);
                // Machine 52 has no packaged icon: it shows the default icon that its remote picture is downloaded into.
                Assert.Equal(new[] { "Game51", "Game4", "Game52" }, bootstrapper.Lobby.AllSlotsHolder.Children.Select(h => h.Id));
                // Its picture is downloaded into it: the default picture and the loader give way to it.
                var icon52 = bootstrapper.Lobby.AllSlotsHolder.Children.Single(h => h.Id == "Game52").FindById<Evtero.Scene.V3.Widgets.ButtonNode>("Button");
                var dispatcher = container.Resolve<Slots.Common.Screen.IDispatcher>();
                for (var i = 0; i < 100 && await dispatcher.ToGameThreadAsync(() => icon52.FindById("Loader")) != null; i++)
                    await Task.Delay(100);
                Assert.Null(await dispatcher.ToGameThreadAsync(() => icon52.FindById("DefaultSpr")));
                Assert.Single(await dispatcher.ToGameThreadAsync(() => icon52.FindById<Evtero.Scene.V3.ContainerNode>("IconSpr").Children.ToList()));
                // Over it, the plugin screen where a machine opens.
                Assert.Contains(container.Resolve<ZALVETIA.Common.UserInterface.Plugin.PluginScreen>().SceneObject, container.Resolve<Game>().Children);
                // The signed-in player's messaging client connects to the messaging cluster.
                for (var i = 0; i < 100 && servers.Messaging.Connections == 0; i++)
                    await Task.Delay(100);
                Assert.Equal(1, servers.Messaging.Connections);
                // The scenes' Spine 4 nodes are built by their builder.
                Assert.NotNull(Evtero.Scene.V3.Builders.V3.NodeFunctions.DefaultFunctions.BuildFunctions[109]);
            }
            finally
            {
                activity.Finish();
            }
        }
    }
}
