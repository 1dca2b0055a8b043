using System.Collections.Generic;
using System.Linq;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using MinigameEngine.Infrastructure.Executor.Extensions;
using Slots.Common;
using Slots.Common.Machines;
using ZALVETIA.Machines.Minigame;

namespace Machines.Tests
{
    public class MiniGamePluginJobTests : CheckedHosts
    {
        private const string Config =
            "<MiniGame name=\"cats\"><Rounds>" +
            "<Round name=\"intro\" scene=\"bonus/intro.object\"><Components><Component type=\"ButtonSet\" sendValue=\"GoToNextRound\"><Template value=\"start\" count=\"1\"/></Component></Components></Round>" +
            "<Round name=\"cats\" scene=\"bonus/cats.object\"><Components><Component type=\"ButtonSet\" sendValue=\"Index\"><Template value=\"cat_{0}\" count=\"3\"/></Component></Components></Round>" +
            "<Round name=\"win\" type=\"Popup\" scene=\"bonus/win.object\" isFinalRound=\"true\"><Components><Component type=\"ButtonSet\" sendValue=\"FinishGame\"><Template value=\"collect\" count=\"1\"/></Component></Components></Round>" +
            "</Rounds></MiniGame>";

        /// <summary>Lost (the stand-in's game lost on its last pick, the prizes won before taken back, its answers' running amount
        /// still telling them), its finish tells no win and none is reported.</summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void AMiniGameStartsFromTheBonusPlaysItsRoundsOnTheServersAnswersAndReportsItsWin(bool lost)
        {
            using var host = new MiniGameHost();
            host.WritePackage(39, new Dictionary<string, string>
            {
                ["bonus/config.xml"] = Config,
                ["bonus/intro.object"] = "button start",
                ["bonus/cats.object"] = "button cat_0\nbutton cat_1\nbutton cat_2",
                ["bonus/win.object"] = "button collect"
            });
            host.OpenBonusAsync(39, picks: 3).Wait();
            host.Server.Configuration(39).BonusLost = lost;
            var balance = host.Server.Balance;

            var game = new MiniGame39(host.GameService, new MinigameStartParams { SubGameId = 39, SceneVersion = ContentSystem.Scenes.SceneVersion.V3 }, host.Game);
            var closed = 0;
            var reported = new List<double>();
            game.CloseRequest += (s, e) => closed++;
            game.PointsChanged += (s, e) => reported.Add(e.Count);
            host.Load(() => game.CreateAsync(default, host.Requests, new EventAggregator()), "the game is made");
            game.Start();

            ContainerNode Round() => (ContainerNode)((ContainerNode)game.Scene).Children.LastOrDefault();
            host.Click(Round, "start");
            var picked = balance;
            foreach (var cat in new[] { "cat_2", "cat_0", "cat_1" })
            {
                host.Click(Round, cat);
                // The player picks again once the pick's prize is shown.
                host.RunUntil(() => host.Server.Balance != picked, cat + " is answered");
                picked = host.Server.Balance;
                var shown = System.DateTime.UtcNow.AddMilliseconds(300);
                host.RunUntil(() => System.DateTime.UtcNow > shown, cat + "'s prize is shown");
            }
            host.Click(Round, "collect");
            host.RunUntil(() => closed == 1, "the game asks to close");
            game.Stop();

            var won = host.Server.Balance - balance;
            Assert.Equal(!lost, won > 0);
            Assert.Equal(won, game.ResultingWin);
            Assert.Equal(lost ? new double[0] : new[] { (double)won }, reported);
            game.Dispose();
        }

        /// <summary>Its key's egg pays its prize; where that egg holds the jackpot (the stand-in's, its multiple of the total bet),
        /// the hearts show the chicken from the picked egg, and the finish popup the jackpot's win (their states as the game names them).</summary>
        [Theory]
        [InlineData(0, "select_carrot", "lose")]
        [InlineData(5, "select_egg2", "win")]
        public void MiniGame25PlaysItsCarrotsAndTheEggRoundItsKeyOpensOnTheOlderEngineAndReportsItsWin(int jackpot, string hearts, string finish)
        {
            using var host = new MiniGameHost();
            var balance = OpenMiniGame25Bonus(host);
            host.Server.Configuration(25).BonusSecondRoundJackpot = jackpot;
            var game = StartMiniGame25(host, restored: false);
            host.Click(game.Scene, "start");
            game.LockEggs();
            game.Pick("item7");
            // The key wins nothing and opens the eggs: the picked egg's prize counts up on it. A carrot tapped while the key still
            // plays is dropped as the eggs open (no egg pick; tapped again on the carrots after).
            host.Click(game.Scene, "item12");
            host.Click(game.Scene, "item9");
            var beforeEgg = host.Server.Balance;
            game.Pick("egg2.button");
            var egg = (host.Server.Balance - beforeEgg).ToString("#,0", System.Globalization.CultureInfo.InvariantCulture);
            host.RunUntil(() => (game.Scene().FindByUniqueId("egg2.button.valuetext", '.') as BitmapTextNode)?.TextRenderer.Text == egg, "the egg shows its prize");
            host.RunUntil(() => MiniGame25Play.State(game.Scene().FindByUniqueId("hearts", '.')) == hearts, "the hearts show the egg's prize");
            // Back on the carrots for the picks left; the last ends the bonus on its finish round.
            game.PlayToItsEnd(balance, finish);
        }

        /// <summary>A jackpot its key's egg won before is told on the restore: its finish popup shows the win.</summary>
        [Theory]
        [InlineData(0, "lose")]
        [InlineData(5, "win")]
        public void MiniGame25RestoredReplaysItsPicksMadeBeforeAndGoesOnToItsEnd(int jackpot, string finish)
        {
            using var host = new MiniGameHost();
            var balance = OpenMiniGame25Bonus(host);
            host.Server.Configuration(25).BonusSecondRoundJackpot = jackpot;
            // The bonus played to the egg its key opened, then the machine closed.
            var before = StartMiniGame25(host, restored: false);
            host.Click(before.Scene, "start");
            before.LockEggs();
            before.Pick("item7");
            host.Click(before.Scene, "item12");
            before.Pick("egg2.button");
            before.Game.Dispose();

            // Opened again, it restores the bonus on its carrots: the picks made before (the key's egg among them) replay, and the
            // picks left play on to its end.
            var game = StartMiniGame25(host, restored: true);
            game.LockEggs();
            game.PlayToItsEnd(balance, finish);
        }

        /// <summary>A bonus left on its carrots before any pick restores with no pick to replay: its carrots take their picks.</summary>
        [Fact]
        public void MiniGame25RestoredBeforeAnyPickShowsItsCarrotsWhichTakeAPick()
        {
            using var host = new MiniGameHost();
            OpenMiniGame25Bonus(host);
            var before = StartMiniGame25(host, restored: false);
            host.Click(before.Scene, "start");
            before.Game.Dispose();

            var game = StartMiniGame25(host, restored: true);
            game.LockEggs();
            game.Pick("item3");
            game.Game.Dispose();
        }

        /// <summary>Machine 25's package and its bonus opened: its board of sixteen carrots, its second pick the key to the eggs, its
        /// server naming the bonus's end Bonus. The balance before it.</summary>
        private static long OpenMiniGame25Bonus(MiniGameHost host)
        {
            // Its rounds as its FixConfig finds them by place (invented: the rounds', elements' and nodes' names past those the
            // game gives): the carrots' third element holds a property at its fourth step, the eggs' second and third hold
            // three and four groups of steps; the eggs' second is the one that counts the picked egg's prize up.
            string Steps(int count) => string.Concat(Enumerable.Repeat("<paralleldata><data type=\"EmptyAction\" duration=\"10\"/></paralleldata>", count));
            string Element(string name, string steps) => $"<linkedState name=\"{name}\">{steps}</linkedState>";
            // (the hearts over the eggs, invented, and the finish popup go to the state the game names)
            string Hearts(string element, string state) => $"<paralleldata><data type=\"ComponentAction\" elementId=\"{element}\" eventId=\"{{{state}}}\"/></paralleldata>";
            string Buttons(string template, int count) => $"<Components><Component type=\"Buttons\"><Template value=\"{template}\" count=\"{count}\"/></Component></Components>";
            var config = "<MiniGame name=\"barn\"><Rounds>"
                + "<Round name=\"intro\" type=\"Popup\" scene=\"bonus/intro.object\">" + Buttons("start", 1) + "</Round>"
                + "<Round name=\"carrots\" type=\"Selection\" scene=\"bonus/barn.object\">" + Buttons("item{0}", 16) + "<Execute>"
                + Element("Win", Steps(1)) + Element("FirstRoundWin", Steps(1))
                + Element("BigWin", "<paralleldata><data type=\"EmptyAction\" duration=\"10\"/><data type=\"EmptyAction\" duration=\"10\"/><data type=\"EmptyAction\" duration=\"10\"/>"
                    + "<data type=\"ComponentAction\" elementId=\"{currentSelectedId}\"><properties><property name=\"Visible\" value=\"True\"/></properties></data></paralleldata>")
                + Element("EndBonus", Steps(1)) + Element("StartAnimation", Steps(3)) + Element("Lose", Steps(1)) + "</Execute></Round>"
                + "<Round name=\"eggs\" type=\"Selection\" scene=\"bonus/barn.object\">" + Buttons("egg{0}.button", 4) + "<Execute>"
                + Element("StartAnimation", Steps(1)) + Element("SecondRoundWin", Steps(3) + Hearts("hearts", "HeartsWinState")) + Element("EndBonus", Steps(4)) + "</Execute></Round>"
                + "<Round name=\"finish\" type=\"Popup\" scene=\"bonus/finish.object\">" + Buttons("collect", 1) + "<Execute>" + Element("StartAnimation", Hearts("root", "FihishState"))
                + "</Execute></Round></Rounds></MiniGame>";
            host.WritePackage(25, new Dictionary<string, string>
            {
                ["bonus/config.xml"] = config,
                ["bonus/intro.object"] = "button start",
                ["bonus/barn.object"] = string.Join("\n", Enumerable.Range(0, 16).Select(i => $"button item{i}")
                    .Concat(Enumerable.Range(0, 4).SelectMany(i => new[] { $"node egg{i}", $"button button @egg{i}", "text valuetext @button" }))
                    .Append("control hearts select_carrot select_egg0 select_egg1 select_egg2 select_egg3")),
                ["bonus/finish.object"] = "control root win lose\nbutton collect"
            });
            host.OpenBonusAsync(25, picks: 5).Wait();
            var configuration = host.Server.Configuration(25);
            configuration.BonusPrizes = 16;
            configuration.BonusKeyPick = 2;
            configuration.BonusPlayingState = "BonusGameInProgress";
            configuration.BonusFinishedState = "Bonus";
            return host.Server.Balance;
        }

        /// <summary>The game the bonus host makes for machine 25 (MiniGame{id}), made from the bonus (or its restore) and started on the game.</summary>
        private static MiniGame25Play StartMiniGame25(MiniGameHost host, bool restored)
        {
            var play = new MiniGame25Play(host, new ZALVETIA.Machines.Minigame.MiniGame25.MiniGame25(host.GameService,
                new MinigameStartParams { SubGameId = 25, IsRestored = restored, SceneVersion = ContentSystem.Scenes.SceneVersion.V3 }, host.Game));
            host.Load(() => play.Game.CreateAsync(default, host.Requests, new EventAggregator()), "the game is made");
            // On the game, as the bonus host puts it (its rounds' steps play on its frames).
            host.Game.AddChild(play.Game.Scene);
            play.Game.Start();
            return play;
        }

        private sealed class MiniGame25Play
        {
            private readonly MiniGameHost _host;
            private int _closed;
            private readonly List<double> _reported = new List<double>();

            public MiniGame25Play(MiniGameHost host, ZALVETIA.Machines.Minigame.MiniGame25.MiniGame25 game)
            {
                _host = host;
                Game = game;
                game.CloseRequest += (s, e) => _closed++;
                game.PointsChanged += (s, e) => _reported.Add(e.Count);
            }

            public ZALVETIA.Machines.Minigame.MiniGame25.MiniGame25 Game { get; }

            public ContainerNode Scene() => (ContainerNode)Game.Scene;

            /// <summary>The barn's eggs rest locked until their round takes them (the carrots' round knows only its carrots).</summary>
            public void LockEggs()
            {
                _host.RunUntil(() => Scene().FindByUniqueId("egg3.button", '.') != null, "the barn is shown");
                foreach (var i in Enumerable.Range(0, 4))
                {
                    ((ButtonNode)Scene().FindByUniqueId($"egg{i}.button", '.')).Disabled = true;
                }
            }

            public void Pick(string id)
            {
                var before = _host.Server.Balance;
                _host.Click(Scene, id);
                _host.RunUntil(() => _host.Server.Balance > before, id + " is answered");
            }

            public static string State(Evtero.Scene.V3.AbstractNode node) => (node as ControlNode)?.StateMachine.GetActiveStates().FirstOrDefault()?.Id;

            /// <summary>The carrots' three picks left, the finish round (its popup's state) and its collect, and the bonus's whole win
            /// reported once.</summary>
            public void PlayToItsEnd(long balance, string finish)
            {
                foreach (var carrot in new[] { "item3", "item9", "item14" })
                {
                    Pick(carrot);
                }
                _host.RunUntil(() => Scene().Children.OfType<ControlNode>().Any(popup => popup.FindByUniqueId("collect", '.') != null && State(popup) == finish), "the finish popup shows " + finish);
                // The finish popup dims the board with a live overlay (the intro's popup dimmed it with the same one, taken out alive as it ended).
                Assert.Equal(new[] { false }, Scene().Children.OfType<Evtero.Ext.Scene.FadeWidgetNode>().Select(dim => dim.IsDisposed));
                _host.Click(Scene, "collect");
                _host.RunUntil(() => _closed == 1, "the game asks to close");
                Game.Stop();

                var won = _host.Server.Balance - balance;
                Assert.True(won > 0);
                Assert.Equal(won, Game.ResultingWin);
                Assert.Equal(new[] { (double)won }, _reported);
                Game.Dispose();
            }
        }
        [Fact]
        public void TheBurgerGameStartsFromTheBonusWithItsItemsToPick()
        {
            using var host = new MiniGameHost();
            host.WritePackage(107, new Dictionary<string, string>
            {
                ["bonus/config.xml"] = "<MiniGame name=\"burger\"><Rounds><Round name=\"burger\" scene=\"bonus/round/burger.object\"><Components>"
                    + "<Component type=\"ButtonSet\" sendValue=\"Index\"><Template value=\"item_{0}\" count=\"25\"/></Component></Components></Round></Rounds></MiniGame>",
                ["bonus/round/burger.object"] = "node dish\nnode dish_holder\nnode holder\n" + string.Join("\n", Enumerable.Range(0, 25).Select(i => $"button item_{i}"))
            });
            host.OpenBonusAsync(107, picks: 25).Wait();

            // Its burger's builder reads the prizes from the package's bonus/round folder.
            var game = new ZALVETIA.Machines.Minigame.MiniGame107.MiniGame107(host.GameService,
                new MinigameStartParams { SubGameId = 107, SceneVersion = ContentSystem.Scenes.SceneVersion.V3 }, host.Game);
            host.Load(() => game.CreateAsync(default, host.Requests, new EventAggregator()), "the game is made");
            game.Start();

            ContainerNode Round() => (ContainerNode)((ContainerNode)game.Scene).Children.LastOrDefault();
            host.RunUntil(() => Round()?.FindByUniqueId("item_24", '.') is Evtero.Scene.V3.Widgets.ButtonNode item && !item.Disabled, "its items can be picked");
            game.Dispose();
        }
        [Fact]
        public void Machine86sProgressivePickGameOpensAnItemWithItsKeyAndEndsOnItsFinalRound()
        {
            using var host = new MiniGameHost();
            host.WritePackage(86, new Dictionary<string, string>
            {
                ["progressive/config3.xml"] = "<MiniGame name=\"keys\"><Rounds><Round name=\"chests\" scene=\"progressive/chests.object\"><Components>"
                    + "<Component type=\"ButtonSet\" sendValue=\"Index\"><Template value=\"item_{0}\" count=\"6\"/></Component></Components></Round>"
                    + "<Round name=\"win\" type=\"Popup\" scene=\"progressive/win.object\" isFinalRound=\"true\"><Components><Component type=\"ButtonSet\" sendValue=\"FinishGame\">"
                    + "<Template value=\"collect\" count=\"1\"/></Component></Components></Round></Rounds></MiniGame>",
                ["progressive/chests.object"] = string.Join("\n", Enumerable.Range(0, 6).Select(i => $"button item_{i}")),
                ["progressive/win.object"] = "button collect"
            });
            host.OpenBonusAsync(86, picks: 1).Wait();
            host.Server.Configuration(86).BonusFinishedState = "END";
            var balance = host.Server.Balance;

            var game = new ZALVETIA.Machines.Slot.Slot.Slot86.MiniGame863(host.GameService,
                new MinigameStartParams { SubGameId = 86, SceneVersion = ContentSystem.Scenes.SceneVersion.V3 }, host.Game);
            host.Load(() => game.CreateAsync(default, host.Requests, new EventAggregator()), "the game is made");
            game.Start();

            ContainerNode Round() => (ContainerNode)((ContainerNode)game.Scene).Children.LastOrDefault();
            host.Click(Round, "item_3");
            // Its one key opens the item (the server pays its prize) and the last pick leads to the final round.
            host.RunUntil(() => Round()?.FindByUniqueId("collect", '.') != null, "the final round opens");
            Assert.True(host.Server.Balance > balance);
            game.Dispose();
        }
    }
}
