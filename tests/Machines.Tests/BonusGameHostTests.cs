using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Autofac;
using Evtero.Scene.V3;
using ReelsEngine.BaseGame;
using Slots.Common;
using Slots.Common.Plugin;
using StandIns;
using ZALVETIA.Machines.Minigame;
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
    }
}
