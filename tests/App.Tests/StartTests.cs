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
using Communicator.Core;
using Communicator.Core.Commands;
using Communicator.Core.Responses;
using Communicator.Core.Selectors;
using Communicator.Core.Selectors.Predicates;
using BrivaRix.Android;
using BrivaRix.AutomationTests;
using Evtero;
using Evtero.Scene.V3.Widgets;
using RemoteResources;
using Slots.Common.RemoteResource.Machines.Model;
using StandIns;
using UserService;
using ZALVETIA.Common.Model.Plugins;
using ZALVETIA.Common.Utils;

// The tests share one stand-in device (its preferences, looper and the app's process-wide state),
// as one device runs one app at a time: they run one after another.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace App.Tests
{
    public class StartTests
    {
        private static string NewFolder() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static NodeSelectorByPredicate ById(string id) => new NodeSelectorByPredicate(new NodePredicateById { NodeId = id });

        private static async Task<object> PostCommand(HttpClient client, int port, object command)
        {
            var serializer = new Polenter.Serialization.SharpSerializer(binarySerialization: true);
            var request = new MemoryStream();
            serializer.Serialize(command, request);
            var response = await client.PostAsync($"http://127.0.0.1:{port}/communicator/processCommand?commandName={command.GetType().Name}", new ByteArrayContent(request.ToArray()));
            return serializer.Deserialize(new MemoryStream(await response.Content.ReadAsByteArrayAsync()));
        }

        [Fact]
        public async Task TheDevelopmentBuildsAutomationServerFindsAndInjectsIntoTheShownLobby()
        {
            await using var servers = await StandInServers.StartAsync(0, NewFolder(), 51, 4);
            var (activity, container) = await StartedApp.StartAsync(servers);
            var testPlugin = new TestPluginServerWrapper();
            try
            {
                Assert.True(StartedApp.Bootstrapper(activity).Started.Wait(TimeSpan.FromSeconds(30)));
                // As the development build's activity starts it once the game has initialized, on a free port.
                var port = FreePort();
                var game = (GameV3)container.Resolve<Game>();
                testPlugin.Initialize(game, container, HostingPlatform.Android, port);
                testPlugin.Start();
                using var client = new HttpClient();

                // The communicator reads the app's V3 scene; no V2 scene plug-in is served.
                Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"http://127.0.0.1:{port}/scene/tree")).StatusCode);
                var icon = Assert.IsType<SceneNode>(await PostCommand(client, port, new GetObjectCommand { Selector = ById("Game51"), State = ObjectState.Properties }));
                Assert.Equal("Game51", icon.GetProperty<string>("Id"));
                // A chained selector (ThenNext: its StartFrom and Next refer to each other, and travel as one graph) finds the icon's button.
                var chained = Assert.IsType<SceneNode>(await PostCommand(client, port, new GetObjectCommand { Selector = ById("Game51").ThenNext(ById("Button")) }));
                var button = StartedApp.Bootstrapper(activity).Lobby.AllSlotsHolder.Children.Single(h => h.Id == "Game51").FindById<ButtonNode>("Button");
                Assert.Equal((nameof(ButtonNode), button.GetPath().ToString()), (chained.Type, chained.Path.ToString()));

                // A scene part is injected under it from a zip of the app's own icon package.
                var zipped = new MemoryStream();
                using (var zip = new System.IO.Compression.ZipArchive(zipped, System.IO.Compression.ZipArchiveMode.Create, true))
                using (var entry = zip.CreateEntry("placeholder.bip").Open())
                using (var package = game.Platform.FileSystem.AssetStorage.OpenStream("Lobby/GameIcons/Normal/placeholder.bip"))
                    package.CopyTo(entry);
                var inject = new InjectScenePartCommand(zipped.ToArray(), icon.Path, "icon.object", 1, "an icon");
                Assert.IsType<InjectResponse>(await PostCommand(client, port, inject));
                var hierarchy = Assert.IsType<SceneHierarchy>(await PostCommand(client, port, new GetSceneHierarchyCommand()));
                Assert.Equal(inject.Entity.Id, Assert.Single(hierarchy.Injections).Id);
            }
            finally
            {
                testPlugin.Stop();
                activity.Finish();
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
