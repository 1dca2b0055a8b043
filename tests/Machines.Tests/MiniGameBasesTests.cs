using System.Collections.Generic;
using System.Linq;
using Evtero.Scene.V3;
using MinigameEngine.Infrastructure.Executor.Extensions;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;
using Slots.Common.Plugin.Model;
using ZALVETIA.Machines.Minigame.MiniGamePluginV3;

namespace Machines.Tests
{
    /// <summary>The games on the bases written for them: 237's round, 179's book (158's lines), 166's jackpot wheel, and 196's wheel.</summary>
    public class MiniGameBasesTests : CheckedHosts
    {
        /// <summary>
        /// A final popup round whose single collect button sends FinishGame; each config appends
        /// it, and 196 renames copies of it.
        /// </summary>
        private const string WinPopup =
            "<Round name=\"win\" type=\"Popup\" scene=\"bonus/win.object\" isFinalRound=\"true\"><Components><Component type=\"ButtonSet\" sendValue=\"FinishGame\"><Template value=\"collect\" count=\"1\"/></Component></Components></Round>";

        [Fact]
        public void Slot237sKeysRoundPicksAChestAndReportsItsWin()
        {
            using var host = new MiniGameHost();
            host.WritePackage(237, new Dictionary<string, string>
            {
                ["bonus/round0.xml"] = "<MiniGame name=\"keys\"><Rounds><Round name=\"chests\" scene=\"bonus/chests.object\"><Components><Component type=\"ButtonSet\" sendValue=\"Index\"><Template value=\"chest_{0}\" count=\"3\"/></Component></Components></Round>" + WinPopup + "</Rounds></MiniGame>",
                ["bonus/chests.object"] = "button chest_0\nbutton chest_1\nbutton chest_2",
                ["bonus/win.object"] = "button collect"
            });
            host.OpenBonusAsync(237, picks: 1).Wait();
            // The test expects the game to get the same prize list, so chest_1's win is prizes[1].
            var prizes = host.GameService.BonusAsync<BonusLevelResponse>(0, 237, BonusAction.Start).Result.icons;

            var game = new ZALVETIA.Machines.Minigame.MiniGame237.MiniGame237Round0(host.GameService, StartParams(237), host.Game);
            Play(host, game, new[] { "chest_1" });

            Assert.Equal(prizes[1], game.ResultingWin);
        }

        [Fact]
        public void Slot179sBookSendsEachPickAsItsPlaceOnItsLine()
        {
            using var host = new MiniGameHost();
            host.WritePackage(179, new Dictionary<string, string>
            {
                ["bonus/book/book0.xml"] = "<MiniGame name=\"book\"><Rounds><Round name=\"book\" scene=\"bonus/book.object\"><Components><Component type=\"ButtonSet\" sendValue=\"Index\"><Template value=\"item_{0}\" count=\"19\"/></Component></Components></Round>" + WinPopup + "</Rounds></MiniGame>",
                ["bonus/book.object"] = string.Join("\n", Enumerable.Range(0, 19).Select(i => $"button item_{i}")),
                ["bonus/win.object"] = "button collect"
            });
            host.OpenBonusAsync(179, picks: 2).Wait();
            // Nineteen prizes, one for each button in the book.
            host.Server.Configuration(179).BonusPrizes = 19;
            var prizes = host.GameService.BonusAsync<BonusLevelResponse>(0, 179, BonusAction.Start).Result.icons;

            var game = new ZALVETIA.Machines.Minigame.MiniGame179.MiniGame179Book0(host.GameService, StartParams(179), host.Game);
            // The third button of the first line (0-4), then the second of the second line (5-8).
            Play(host, game, new[] { "item_2", "item_6" });

            // item_2 is place 2 on the first line. item_6 is place 6 − 5 = 1 on the second line.
            // So the win is prizes[2] + prizes[1].
            Assert.Equal(prizes[2] + prizes[1], game.ResultingWin);
        }

        [Fact]
        public void Slot166sJackpotWheelStopsOnTheServersSectorAndReportsItsWin()
        {
            using var host = new MiniGameHost();
            host.WritePackage(166, new Dictionary<string, string>
            {
                ["bonus/config2.xml"] = "<MiniGame name=\"jackpot\"><Rounds><Round name=\"wheel\" scene=\"bonus/wheel.object\"><Components><Component type=\"ButtonSet\" sendValue=\"Index\"><Template value=\"spin\" count=\"1\"/></Component></Components>"
                    + "<Execute><DoBonus><DynamicAction name=\"StartWheel\"/><DynamicAction name=\"StopWheel\"/></DoBonus><SelectBonus><DynamicAction name=\"StopWheel\"/></SelectBonus>"
                    + "<BonusJackpotWin><DynamicAction name=\"JackpotFly\"/><DynamicAction name=\"JackpotIncrease\"/></BonusJackpotWin></Execute></Round>" + WinPopup + "</Rounds></MiniGame>",
                ["bonus/wheel.object"] = "button spin\nnode wheel\nnode jackpot_fly\nnode jackpot_0",
                ["bonus/win.object"] = "button collect"
            });
            host.OpenBonusAsync(166, picks: 1).Wait();
            // The wheel's twelve sectors; the server stops it on one of them.
            host.Server.Configuration(166).BonusPrizes = 12;
            host.Server.Configuration(166).BonusDrawnFrom = 12;
            var prizes = host.GameService.BonusAsync<BonusLevelResponse>(0, 166, BonusAction.Start).Result.icons;

            var game = new ZALVETIA.Machines.Minigame.MiniGame166.JackpotMiniGame166(host.GameService, new GameSession(), StartParams(166), host.Game);
            // Captured as the round starts, so the wheel's final angle can be read after play.
            AbstractNode wheel = null;
            Play(host, game, new[] { "spin" }, round => wheel = round.FindByUniqueId("wheel", '.'));

            // The controller counts the sectors the other way round.
            var sector = (int)System.Math.Round(wheel.TransformModel.Angle / 30f) % 12;
            // The angle over 30, rounded and taken mod 12, gives the sector. For example, 90 gives
            // sector 3, and (12 − 3) % 12 = 9 picks prizes[9]; sector 0 maps back to prizes[0].
            Assert.Equal(prizes[(12 - sector) % 12], game.ResultingWin);
        }

        [Fact]
        public void Slot196sWheelBonusStopsOnTheServersSectorAndReportsItsWin()
        {
            using var host = new MiniGameHost();
            // Copies the win popup under another round name, giving three final popups: coins,
            // jackpot and picks_win.
            string Popup(string name) => WinPopup.Replace("\"win\"", "\"" + name + "\"");
            host.WritePackage(196, new Dictionary<string, string>
            {
                ["bonus/config.xml"] = "<MiniGame name=\"bonus\"><Rounds><Round name=\"wheel\" scene=\"bonus/wheel.object\"><Components><Component type=\"ButtonSet\" sendValue=\"Index\"><Template value=\"spin\" count=\"1\"/></Component></Components>"
                    + "<Execute><DoBonus><DynamicAction name=\"StartWheel\"/><DynamicAction name=\"StopWheel\"/></DoBonus></Execute></Round>"
                    + "<Round name=\"picks\" scene=\"bonus/picks.object\"><Components><Component type=\"ButtonSet\" sendValue=\"Index\"><Template value=\"item_{0}\" count=\"24\"/></Component></Components></Round>"
                    + Popup("coins") + Popup("jackpot") + Popup("picks_win") + "</Rounds></MiniGame>",
                ["bonus/wheel.object"] = "button spin\nnode wheel",
                ["bonus/picks.object"] = string.Join("\n", Enumerable.Range(0, 24).Select(i => $"button item_{i}")),
                ["bonus/win.object"] = "button collect"
            });
            host.OpenBonusAsync(196, picks: 1).Wait();
            host.Server.Configuration(196).BonusPrizes = 12;
            host.Server.Configuration(196).BonusDrawnFrom = 12;
            var prizes = host.GameService.BonusAsync<BonusLevelResponse>(0, 196, BonusAction.Start).Result.icons;

            var startParams = StartParams(196);
            // 196's game reads a bet from its start params, so a bet of value 1 is supplied here.
            startParams.Bet = new ReelsEngine.BaseGame.ReelNetAPI.GameFeatureModel { Value = 1 };
            var game = new ZALVETIA.Machines.Minigame.MiniGame196.MiniGame196(host.GameService, startParams, host.Game);
            AbstractNode wheel = null;
            Play(host, game, new[] { "spin" }, round => wheel = round.FindByUniqueId("wheel", '.'));

            var sector = (int)System.Math.Round(wheel.TransformModel.Angle / 30f) % 12;
            // The same sector mapping as 166's wheel, over 12 sectors of 30.
            Assert.Equal(prizes[(12 - sector) % 12], game.ResultingWin);
        }

        private static MinigameStartParams StartParams(int machine)
        {
            return new MinigameStartParams { SubGameId = machine, SceneVersion = ContentSystem.Scenes.SceneVersion.V3 };
        }

        /// <summary>Makes the game from the server's bonus, picks in turn, collects and checks the win it reports.</summary>
        private static void Play<TResponse>(MiniGameHost host, MiniGamePluginV3<TResponse> game, string[] picks, System.Action<ContainerNode> started = null) where TResponse : BonusLevelResponse
        {
            // The balance before play, so the win can be measured as what the server's balance
            // gained.
            var balance = host.Server.Balance;
            var closed = 0;
            var reported = new List<double>();
            // Counts close requests and records every points value the game reports.
            game.CloseRequest += (s, e) => closed++;
            game.PointsChanged += (s, e) => reported.Add(e.Count);
            host.Load(() => game.CreateAsync(default, host.Requests, new EventAggregator()), "the game is made");
            host.Game.AddChild(game.Scene);
            game.Start();

            ContainerNode Round() => (ContainerNode)((ContainerNode)game.Scene).Children.LastOrDefault();
            // Hands the first round to the caller before any pick, for instance to capture the
            // wheel node.
            started?.Invoke(Round());
            foreach (var pick in picks)
            {
                // Each click waits until the balance rises above its value before the click, so
                // the next pick only follows the server's answer.
                var answered = host.Server.Balance;
                host.Click(Round, pick);
                host.RunUntil(() => host.Server.Balance > answered, pick + " is answered");
            }
            host.Click(Round, "collect");
            // After collect, play ends once exactly one close request has been raised.
            host.RunUntil(() => closed == 1, "the game asks to close");
            game.Stop();

            var won = host.Server.Balance - balance;
            Assert.Equal(won, game.ResultingWin);
            // The gain must be the only points value reported, given once.
            Assert.Equal(new[] { (double)won }, reported);
        }
    }
}
