using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Autofac;
using BrivaRix.AutomationTests;
using Communicator.Core;
using Communicator.Core.Commands;
using Communicator.Core.Selectors;
using Communicator.Core.Selectors.Predicates;
using Evtero;
using Evtero.Scene.V3.Widgets;
using Polenter.Serialization;
using StandIns;

namespace App.Tests
{
    public class AutomationSelectorTests
    {
        private static NodeSelectorByPredicate ById(string id) => new NodeSelectorByPredicate(new NodePredicateById { NodeId = id });

        [Fact]
        public async Task A_chained_selector_posted_to_the_automation_server_finds_a_lobby_icons_button_under_its_icon()
        {
            await using var servers = await StandInServers.StartAsync(0, StartTests.NewFolder(), 51);
            var (activity, container) = await StartedApp.StartAsync(servers);
            var testPlugin = new TestPluginServerWrapper();
            try
            {
                var bootstrapper = StartedApp.Bootstrapper(activity);
                Assert.True(bootstrapper.Started.Wait(TimeSpan.FromSeconds(30)));
                var port = StartTests.FreePort();
                testPlugin.Initialize((GameV3)container.Resolve<Game>(), container, HostingPlatform.Android, port);
                testPlugin.Start();

                // ThenNext: the chain's StartFrom and Next refer to each other, and travel as one graph.
                var serializer = new SharpSerializer(binarySerialization: true);
                var request = new MemoryStream();
                serializer.Serialize(new GetObjectCommand { Selector = ById("Game51").ThenNext(ById("Button")) }, request);
                using var client = new HttpClient();
                var response = await client.PostAsync($"http://127.0.0.1:{port}/communicator/processCommand?commandName={nameof(GetObjectCommand)}", new ByteArrayContent(request.ToArray()));
                var node = Assert.IsType<SceneNode>(serializer.Deserialize(await response.Content.ReadAsStreamAsync()));

                var button = bootstrapper.Lobby.AllSlotsHolder.Children.Single(h => h.Id == "Game51").FindById<ButtonNode>("Button");
                Assert.Equal((nameof(ButtonNode), button.GetPath().ToString()), (node.Type, node.Path.ToString()));
            }
            finally
            {
                testPlugin.Stop();
                activity.Finish();
            }
        }
    }
}
