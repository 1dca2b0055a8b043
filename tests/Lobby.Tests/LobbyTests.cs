/*
 * Tests the lobby's side of the machines in four parts. The plugins manager reads a games-info
 * response and decides which machines are listed, featured, elite, available and locked for a user
 * level. The plugin screen hosts one machine's scene, pauses it and routes the back button. The
 * event aggregator delivers messages sent asynchronously, and the jackpot ticker keeps a running
 * winner after its runner is disposed. Machine stands in for a machine plugin whose back handling
 * is settable, and the tests that make a game clear the thread's synchronization context right
 * after.
 */
using System.Linq;
using Evtero.Components;
using Evtero.Platform.Null;
using Evtero.Scene.V2;
using Newtonsoft.Json;
using Slots.Common;
using Slots.Common.API.Model.LobbyService.Games;
using Slots.Common.Machines;
using ZALVETIA.Common.Model.Jackpot;
using ZALVETIA.Common.Model.Plugins;
using ZALVETIA.Common.UserInterface.Jackpot;
using ZALVETIA.Common.UserInterface.Plugin;
using static Lobby.Tests.BlankScene;
using V3 = Evtero.Scene.V3;

// Each game registers its scene readers in the engine's shared default reader managers, which two games made
// at once break: one test at a time, as the device runs one game.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Lobby.Tests
{
    public class LobbyTests
    {
        /// <summary>
        /// A machine as the machines' slot game factory hands it to the lobby: its scene, pausing
        /// and the back button.
        /// </summary>
        internal class Machine : IPlugin
        {
            /// <summary>
            /// The scene is a new scene object of the given game, which the plugin screen is
            /// expected to adopt as its only child.
            /// </summary>
            public Machine(SlotsGame game, int subGameId)
            {
                SubGameId = subGameId;
                Scene = new SceneObject(game);
            }

            public int SubGameId { get; }

            public GameComponent Scene { get; }

            public bool Paused { get; private set; }

            /// <summary>
            /// Settable so a test decides whether the machine takes the back press itself.
            /// </summary>
            public bool HandlesBack { get; set; }

            public void Pause(bool pause) => Paused = pause;

            public bool OnNavigateBack() => HandlesBack;
        }
        /// <summary>
        /// Four subtypes: 101 featured at level 1, 102 new at level 12, 103 upcoming with no asset
        /// id, and 104 in maintenance and VIP enabled at level 3.
        /// </summary>
        private const string GamesInfoJson = @"{ ""gameType"": { ""gameSubTypes"": [
            { ""gameSubTypeId"": 101, ""assetId"": 5001, ""levelTypeId"": 1, ""featureGame"": true },
            { ""gameSubTypeId"": 102, ""assetId"": 5002, ""levelTypeId"": 12, ""newGame"": true },
            { ""gameSubTypeId"": 103, ""levelTypeId"": 1, ""upcomming"": true },
            { ""gameSubTypeId"": 104, ""levelTypeId"": 3, ""maintenanceMode"": true, ""vipEnabled"": true } ] } }";

        [Fact]
        public void TheLobbyListsTheMachinesThatTheGamesInfoNames()
        {
            var plugins = new PluginsManager { UserLevel = 5 };
            Assert.Empty(plugins.Games);

            Assert.True(plugins.SetGamesInfo(JsonConvert.DeserializeObject<GetGamesInfoResponse>(GamesInfoJson)));

            // All four subtypes are listed in the order of the response, whatever their flags.
            Assert.Equal(new[] { 101, 102, 103, 104 }, plugins.Games.Select(g => g.gameSubTypeId));
            Assert.Equal(101, plugins.GetFeaturedMachine().gameSubTypeId);
            // The VIP-enabled subtype 104 is the elite machine even though it is in maintenance.
            Assert.Equal(104, plugins.GetEliteMachine().gameSubTypeId);
            // Only 101 and 102 count as available; 103 is upcoming and 104 in maintenance.
            Assert.Equal(new[] { 101, 102 }, plugins.Games.Where(plugins.IsAvailable).Select(g => g.gameSubTypeId));
            // At user level 5, 101 at level 1 is open while 102 at level 12 is locked; an unknown
            // id such as 999 counts as locked and unsupported.
            Assert.False(plugins.IsLocked(101));
            Assert.True(plugins.IsLocked(102));
            Assert.True(plugins.IsLocked(999));
            Assert.False(plugins.IsGameSupported(999));

            // Raising the user to level 12 opens 102, so a level equal to the machine's unlocks
            // it.
            plugins.UserLevel = 12;
            Assert.False(plugins.IsLocked(102));
            // An empty response is rejected and leaves the four games already set in place.
            Assert.False(plugins.SetGamesInfo(new GetGamesInfoResponse()));
            Assert.Equal(4, plugins.Games.Count);
        }

        [Fact]
        public void TheLobbyOpensAMachineOfTheGamesInfoInThePluginScreen()
        {
            using var platform = new NullPlatform(new NullPlatformOptions());
            using var game = new SlotsGame(platform);
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);
            var plugins = new PluginsManager { UserLevel = 5 };
            plugins.SetGamesInfo(JsonConvert.DeserializeObject<GetGamesInfoResponse>(GamesInfoJson));
            // The first machine both available and unlocked at level 5 is 101.
            var chosen = plugins.Games.First(g => plugins.IsAvailable(g) && !plugins.IsLocked(g));

            var machine = new Machine(game, chosen.gameSubTypeId);
            var screen = new PluginScreen(null, game);
            screen.Initialize(machine, null);

            Assert.Equal(101, machine.SubGameId);
            Assert.Same(machine.Scene, screen.SceneObject.Children.Single());
            // Pausing the screen should pass the pause on to the machine.
            screen.TryPause();
            Assert.True(machine.Paused);

            // The back button goes to the machine first, then to the screen's own handler.
            int backs = 0;
            screen.HandleBack = () => backs++;
            machine.HandlesBack = true;
            // OnNavigateBack reports true in both cases; only whether the screen's own handler
            // runs changes.
            Assert.True(screen.OnNavigateBack());
            Assert.Equal(0, backs);
            machine.HandlesBack = false;
            Assert.True(screen.OnNavigateBack());
            Assert.Equal(1, backs);

            // Deinitializing should take the machine's scene back out of the screen.
            screen.Deinitialize();
            Assert.Empty(screen.SceneObject.Children);
        }

        /// <summary>
        /// Messages sent asynchronously from the game thread are heard there (their listeners change what its frames update)
        /// before the sender goes on, in the order they were sent.
        /// </summary>
        [Fact]
        public void Messages_sent_asynchronously_from_the_game_thread_are_heard_there_in_their_order()
        {
            using var platform = new NullPlatform(new NullPlatformOptions());
            var events = new EventAggregator();
            var heard = new Heard();
            events.AddListener(heard);
            events.SendMessageAsync("first");
            events.SendMessageAsync("second");
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);

            // Both messages should arrive in send order and on the test's own thread, the one that
            // sent them.
            Assert.Equal(new[] { ("first", System.Environment.CurrentManagedThreadId), ("second", System.Environment.CurrentManagedThreadId) }, heard);
        }

        [Fact]
        public async System.Threading.Tasks.Task TheJackpotTickerQueuesAWinnerAgainAfterItsPassAndKeepsItAlive()
        {
            using var platform = new NullPlatform(new NullPlatformOptions());
            using var game = new SlotsGame(platform);
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);
            V3.BitmapTextNode Text(string id)
            {
                var text = Node(new V3.BitmapTextNode(game, null), id);
                // "{0}" is a format item, so each text has a placeholder to be filled with its
                // value.
                text.TextRenderer.Text = "{0}";
                return text;
            }
            var holder = new V3.ContainerNode(game);
            // The 10 by 10 holder sets the pass time given in the comment below.
            holder.BoundingRect = new Evtero.Rectangle(new Evtero.Size(10, 10));
            var item = new JackpotRunningTickerUiControl(Node(new V3.ContainerNode(game), "root",
                Node(new V3.ControlNode(game), "WinnerItem", Node(new V3.ControlNode(game), "WinnerIcon"),
                    Node(new V3.ControlNode(game), "CoinsContainer", Text("CoinsText")), Text("MachineName"), Text("WinnerName"))));
            item.Initialize();
            // The icon factory returns null for any size, so the winner has no icon image.
            var winner = new WinnerModel(item, new JackpotWinnerInfo("Ann", "Slot", 1000, size => null), holder, null);

            // A pass over a holder 10 wide takes a fifth of a second, so the winner runs several.
            var runner = new JackpotWinnerRunner(holder);
            runner.UpdateWinners(new System.Collections.Generic.List<WinnerModel> { winner });
            // One second covers about five passes at a fifth of a second each.
            await System.Threading.Tasks.Task.Delay(1000);
            runner.Dispose();
            // This wait spans two more passes, in which a runner still going would queue the
            // winner again.
            await System.Threading.Tasks.Task.Delay(400);

            // After disposal the ticker control must stay alive and stay the holder's single
            // child, neither removed nor added twice.
            Assert.False(item.IsDisposed);
            Assert.Same(item, Assert.Single(holder.Children));
        }

        /// <summary>
        /// Records each message with the id of the thread that handled it, so order and thread can
        /// be compared together.
        /// </summary>
        private sealed class Heard : System.Collections.Generic.List<(string, int)>, IListener<string>
        {
            public void Handle(string message) => Add((message, System.Environment.CurrentManagedThreadId));
        }
    }
}
