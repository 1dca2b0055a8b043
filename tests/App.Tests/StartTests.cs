using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using BrivaRix.Android;
using BrivaRix.AutomationTests;
using Evtero;
using Evtero.Platform;
using Evtero.Platform.Null;
using Newtonsoft.Json.Linq;
using Slots.Android;
using Slots.Common.DeviceInfo;
using XLog;
using XLog.Categories;
using XLog.Formatters;
using ZALVETIA.Common.Bootstrapper;
using ZALVETIA.Common.Utils;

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
        }

        private sealed class StayingExit : IApplicationExit
        {
            public Task<bool> PromptExit() => Task.FromResult(false);
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Fact]
        public async Task TheAutomationServerAnswersASceneQueryWhileTheGameRuns()
        {
            var port = FreePort();
            var testPlugin = new TestPluginServerWrapper();
            using var started = new ManualResetEventSlim();
            BrivaRixGame game = null;
            var thread = new Thread(() =>
            {
                var platform = new NullPlatform(new NullPlatformOptions { DisplayMode = new DisplayMode(800, 600, ScreenOrientation.Unsupported) });
                var earlyBootstrapper = new HostEarlyBootstrapper(new Activity(), platform);
                earlyBootstrapper.Initialize(null);
                var bootstrapper = new HostBootstrapper(earlyBootstrapper);
                game = new BrivaRixGame(platform, bootstrapper, new StayingExit());
                // As the activity does once the game has initialized.
                game.Initialized += () =>
                {
                    testPlugin.Initialize(game, bootstrapper.Container, HostingPlatform.Android, port);
                    testPlugin.Start();
                    started.Set();
                };
                game.Run();
            }) { IsBackground = true };
            thread.Start();
            Assert.True(started.Wait(TimeSpan.FromSeconds(20)));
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
    }
}
