using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Evtero.Media;
using Evtero.Scene.V2;
using Evtero.Scene.V3;
using ReelsEngine.BaseGame;
using Slots.Common;
using Slots.Common.DeviceInfo;
using Slots.Common.Machines;
using Slots.Common.Plugin;
using Slots.Common.Screen;
using StandIns;
using ZALVETIA.Machines.Minigame;
using ZALVETIA.Machines.Minigame.MiniGame;
using ZALVETIA.Machines.Slot.Events;
using ZALVETIA.Machines.VideoSlot.VideoSlot;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.Factory.Components;

namespace Machines.Tests
{
    public class BonusGameHostTests
    {
        [Fact]
        public async Task A_machines_bonus_spin_opens_its_mini_game_on_the_game_and_the_slot_goes_on_once_it_closes()
        {
            using var host = new MiniGameHost();
            await using var server = await GameServer.StartAsync(0, 45);
            // Its reels' four rows.
            server.Configuration(45).Rows = 4;
            var aggregator = new EventAggregator();
            var files = new Dictionary<string, string>
            {
                ["bonus/config.xml"] = "<MiniGame name=\"pick\"><Rounds>" +
                    "<Round name=\"pick\" scene=\"bonus/pick.object\"><Components><Component type=\"ButtonSet\" sendValue=\"Index\"><Template value=\"item_{0}\" count=\"3\"/></Component></Components></Round>" +
                    "<Round name=\"win\" type=\"Popup\" scene=\"bonus/win.object\" isFinalRound=\"true\"><Components><Component type=\"ButtonSet\" sendValue=\"FinishGame\"><Template value=\"collect\" count=\"1\"/></Component></Components></Round>" +
                    "</Rounds></MiniGame>",
                ["bonus/pick.object"] = "button item_0\nbutton item_1\nbutton item_2",
                ["bonus/win.object"] = "button collect",
            };
            // The program's machines' module registers the mini games with the game and the services they take.
            BonusGameHost bonusHost = null;
            var game = await SlotFactoryTests.StartAsync(host, server, 45, typeof(Slot45Builder), aggregator, files, builder =>
            {
                builder.RegisterModule<MiniGamesModule>();
                builder.RegisterInstance(host.Game);
                builder.RegisterInstance(host.Requests);
                builder.RegisterInstance(aggregator).As<IEventAggregator>();
                builder.RegisterInstance(new GameService(server.Url, () => new HttpClient())).As<IGameService>();
                builder.RegisterBuildCallback(container => bonusHost = container.Resolve<BonusGameHost>());
            });

            // The test build's cheat that a tap on the fourth reel sets: the server answers a bonus.
            ((MachineEnvironment)game.ReelsGame.GameEnvironment).CheatArea.LastCheat = Slots.Common.Network.ApiRequests.ApiRequest.Cheat.Bonus;
            host.OnGameThread(game.FooterComponent.Footer.SlotFooter.SpinButton.DoClick);
            ContainerNode Round() => (ContainerNode)((ContainerNode)bonusHost?.MiniGame?.Scene)?.Children.LastOrDefault();
            host.RunUntil(() => bonusHost.MiniGame is MiniGame45 && Round() != null, "the bonus opens the machine's mini game");
            var miniGame = bonusHost.MiniGame;
            host.RunUntil(() => host.Game.HasComponent(miniGame.Scene), "the mini game is on the game");
            Assert.True(ReelsStates.ActiveStateIs(game.ReelsGame.GameLogic, ReelsStates.Bonus));

            // The player backs out of the game: the host takes it away and the slot goes on.
            host.OnGameThread(() => miniGame.OnNavigateBack());
            host.RunUntil(() => bonusHost.MiniGame == null && ReelsStates.ActiveStateIs(game.ReelsGame.GameLogic, ReelsStates.Idle), "the slot goes on");
            Assert.False(host.Game.HasComponent(miniGame.Scene));
        }

        [Fact]
        public async Task An_older_video_slots_bonus_opens_its_older_mini_game_and_the_slot_hears_it_finished()
        {
            using var host = new MiniGameHost();
            host.Game.MediaProviders.AddProvider(typeof(IResourceProvider), new DefaultResourceProvider());
            await using var server = await GameServer.StartAsync(0, 18);
            server.Configuration(18).BonusPicks = 1;
            server.Configuration(18).BonusFinishedState = "CLOSED";
            // The machine's package holds the slot's and its mini game's scenes (one loading screen, V1, for both).
            VideoSlotPluginTests.WritePackages(host, server, 18, SmartMiniGameTests.Package(), SmartMiniGameTests.Config);
            ZALVETIA.Machines.Sound.BaseSoundManager.SubscribeToUserSettings(new UserSettings(new SmartMiniGameTests.Settings()));
            host.Game.Render();

            var aggregator = new EventAggregator();
            var builder = new ContainerBuilder();
            builder.RegisterModule<MiniGamesModule>();
            // The older video slots registered by their own type, as the program's machines' module registers them.
            builder.RegisterType<VideoSlotPlugin>().ExternallyOwned();
            builder.RegisterInstance(host.Game);
            builder.RegisterInstance(host.Requests);
            builder.RegisterInstance(aggregator).As<IEventAggregator>();
            builder.RegisterInstance(new GameService(server.Url, () => new HttpClient())).As<IGameService>();
            builder.RegisterInstance(new VideoSlotPluginTests.Host()).As<IDispatcher>();
            builder.RegisterInstance(new UserSettings(new SmartMiniGameTests.Settings()));
            builder.RegisterInstance(new GameSession { SessionInfo = new SessionInfo() });
            using var container = builder.Build();
            var bonusHost = container.Resolve<BonusGameHost>();
            var plugin = container.Resolve<VideoSlotPlugin>(new TypedParameter(typeof(int), 18), new TypedParameter(typeof(bool), false),
                new TypedParameter(typeof(IUiControlFactory), new UiControlFactory(ZALVETIA.Machines.Shared.Utils.GetContentProvider(host.Game, "game18"))));
            var finished = new Finished();
            aggregator.AddListener(finished);
            plugin.CreateLoadingScreen();
            var created = plugin.CreateAsync(new ContainerNode(host.Game), new Evtero.Size(0, 0), new PluginFeatures { IsAutoSpinEnabled = true }, CancellationToken.None, host.Requests, null, aggregator);
            host.RunUntil(() => created.IsCompleted, "the plug-in is made");
            await created;
            host.OnGameThread(plugin.Start);

            // A test build's cheat asks the server for a bonus on the next spin.
            aggregator.SendMessage(new SlotEvents.CheatEvent(Slots.Common.Network.ApiRequests.ApiRequest.Cheat.Bonus));
            host.OnGameThread(plugin.Footer.SlotFooter.SpinButton.DoClick);
            host.RunUntil(() => bonusHost.MiniGame is MiniGame18 && host.Game.HasComponent(bonusHost.MiniGame.Scene), "the bonus opens the machine's mini game on the game");
            var scene = (SceneObject)bonusHost.MiniGame.Scene;
            SmartMiniGameTests.Tap(host, scene, "item1");
            host.RunUntil(() => scene.FindById<SceneObject>("back.button") != null, "the win is shown");
            SmartMiniGameTests.Tap(host, scene, "back.button");
            host.RunUntil(() => bonusHost.MiniGame == null && finished.Count == 1, "the slot hears its bonus finished");
            Assert.False(host.Game.HasComponent(scene));
            host.OnGameThread(plugin.Stop);
            host.OnGameThread(plugin.Destroy);
        }

        private sealed class Finished : IListener<SlotEvents.BonusFinished>
        {
            public int Count { get; private set; }

            public void Handle(SlotEvents.BonusFinished message) => Count++;
        }
    }
}
