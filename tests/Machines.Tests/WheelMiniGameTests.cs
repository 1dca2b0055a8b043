/*
 * Checks that the wheel bonus game's outcome matches the server's prize list from end to end. A
 * host is given a content package with the game's round config and scene objects, and the server
 * is set to give 72 prizes. The game is created, added to the host's screen and started. The test
 * then presses spin and collect and waits for the close request. Finally it checks that three
 * things agree: the sector the first wheel stopped on, the change in the server balance, and the
 * win the game reports.
 */
using System.Collections.Generic;
using System.Linq;
using Evtero.Scene.V3;
using MinigameEngine.Infrastructure.Executor.Extensions;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;
using Slots.Common.Plugin.Model;
using ZALVETIA.Machines.Minigame;

namespace Machines.Tests
{
    public class WheelMiniGameTests : CheckedHosts
    {
        /// <summary>
        /// Popup body shared by all three final rounds: one collect button that sends FinishGame,
        /// which is what leads the game to ask to close.
        /// </summary>
        private const string Popup = "<Components><Component type=\"ButtonSet\" sendValue=\"FinishGame\"><Template value=\"collect\" count=\"1\"/></Component></Components>";

        /// <summary>
        /// One spinning round whose single spin button sends Index and whose Execute starts the
        /// wheel animation and stops it afterwards, followed by three final popup rounds that all
        /// use the same win scene.
        /// </summary>
        private const string Config =
            "<MiniGame name=\"wheels\"><Rounds>" +
            "<Round name=\"wheels\" scene=\"bonus/wheels.object\"><Components><Component type=\"ButtonSet\" sendValue=\"Index\"><Template value=\"spin\" count=\"1\"/></Component></Components>" +
            "<Execute><StartAnimation><DynamicAction name=\"StartWheel\"/></StartAnimation><Post><DynamicAction name=\"StopWheel\"/></Post></Execute></Round>" +
            "<Round name=\"mega\" type=\"Popup\" scene=\"bonus/win.object\" isFinalRound=\"true\">" + Popup + "</Round>" +
            "<Round name=\"jackpot\" type=\"Popup\" scene=\"bonus/win.object\" isFinalRound=\"true\">" + Popup + "</Round>" +
            "<Round name=\"win\" type=\"Popup\" scene=\"bonus/win.object\" isFinalRound=\"true\">" + Popup + "</Round>" +
            "</Rounds></MiniGame>";

        [Fact]
        public void TheWheelSpinsAndStopsOnThePrizeTheServerNames()
        {
            using var host = new MiniGameHost();
            host.WritePackage(102, new Dictionary<string, string>
            {
                ["bonus/config.xml"] = Config,
                ["bonus/wheels.object"] = "button spin\ncontrol wheel_1\ncontrol wheel_2\ncontrol wheel_3\ncontrol bg_sound bg_1\ncontrol wheel_spin_sound spin_1 stop_1",
                ["bonus/win.object"] = "button collect"
            });
            host.OpenBonusAsync(102, picks: 1).Wait();
            // The three wheels' 72 sectors; the server stops the first wheel on one of its 36.
            host.Server.Configuration(102).BonusPrizes = 72;
            host.Server.Configuration(102).BonusDrawnFrom = 36;
            // The prize list is taken before the game runs and then indexed by the wheel's
            // stopping sector at the end.
            var prizes = host.GameService.BonusAsync<BonusLevelResponse>(0, 102, BonusAction.Start).Result.icons;
            // Balance before the bonus, so that the difference afterwards is only what the game
            // paid.
            var balance = host.Server.Balance;

            var game = new MiniGame102(host.GameService, new MinigameStartParams { SubGameId = 102, SceneVersion = ContentSystem.Scenes.SceneVersion.V3 }, host.Game);
            // Counts CloseRequest events so the wait below also fails if the game raises it more
            // than once before the check.
            var closed = 0;
            game.CloseRequest += (s, e) => closed++;
            host.Load(() => game.CreateAsync(default, host.Requests, new EventAggregator()), "the game is made");
            // The plugin screen shows the game's scene, which the game's frames then update.
            host.Game.AddChild(game.Scene);
            game.Start();

            // The current round is the scene's last child; it is looked up again on each call
            // because the popup round replaces the wheel round after spinning.
            ContainerNode Round() => (ContainerNode)((ContainerNode)game.Scene).Children.LastOrDefault();
            var wheels = Round();
            var wheel = wheels.FindByUniqueId("wheel_1", '.');
            // Waits for the start animation to move the wheel off zero before spin is pressed.
            host.RunUntil(() => wheel.TransformModel.Angle != 0, "the wheel turns");
            // Click receives the Round function rather than a node so it finds the button in
            // whichever round is current at that moment.
            host.Click(Round, "spin");
            host.Click(Round, "collect");
            host.RunUntil(() => closed == 1, "the game asks to close");
            game.Stop();

            var won = host.Server.Balance - balance;
            // Each sector spans 10 degrees and 36 sectors make a full turn; for example, an angle
            // of 1270 rounds to 127, and 127 % 36 gives sector 19.
            var sector = (int)System.Math.Round(wheel.TransformModel.Angle / 10f) % 36;
            // The wheel has to stop exactly on a sector boundary: for 1270 degrees, 1270 % 360 =
            // 190, which equals 19 * 10.
            Assert.Equal(sector * 10f, wheel.TransformModel.Angle % 360f, 0.01f);
            Assert.Equal(prizes[sector], won);
            Assert.Equal(won, game.ResultingWin);
            game.Dispose();
        }
    }
}
