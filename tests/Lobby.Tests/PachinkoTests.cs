/*
 * Tests the pachinko mini-game screen and its controller. PachinkoScene builds the node tree, with
 * ids and named states, that the screen is constructed over. The controller is then initialized
 * with that screen, a zone configuration, 300 and 100, and an opening type. The first test reads
 * back how the configuration shows in the scene, then clicks drop and checks dimming and a win
 * animation. The second checks that a disposed controller no longer answers the close button.
 */
using System.Linq;
using System.Threading;
using Evtero;
using Evtero.Ext;
using Evtero.Platform.Null;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common;
using Xunit;
using ZALVETIA.Common.Model.Pachinko;
using ZALVETIA.Common.UserInterface.LotteryTickets.Models;
using ZALVETIA.Common.UserInterface.Pachinko;
using static Lobby.Tests.BlankScene;

namespace Lobby.Tests
{
    public class PachinkoTests
    {
        private static AbstractNode PachinkoScene(Game game)
        {
            BitmapTextNode Text(string id) => Node(new BitmapTextNode(game, null), id);
            ContainerNode Container(string id, params AbstractNode[] children) => Node(new ContainerNode(game), id, children);
            // Gives a control node the named states the controller switches between, such as skin
            // colours or show and hide.
            ControlNode States(string id, string[] states, params AbstractNode[] children) => WithStates(Node(new ControlNode(game), id, children), states);
            // Buttons get an up and a disabled state.
            ButtonNode Button(string id) => WithStates(Node(new ButtonNode(game), id), "up", "dis");
            AbstractNode Sized(AbstractNode node, int width, int height)
            {
                node.BoundingRect = new Rectangle(0, 0, width, height);
                return node;
            }
            // Tube ids run Tube00, Tube01 and on, two digits from the index; each tube nests its
            // skin, animation, content and ultra boost state nodes in that order.
            AbstractNode Tube(int i) => Container($"Tube{i:00}", Text("Multiplier"), Container("PotHolder"),
                States("tubeSkin", new[] { "pink", "blue", "gold" },
                    States("tubeAnimation", new[] { "init", "win", "ultraWin", "dim" },
                        States("TubeContent", new[] { "init", "dim" }, States("tubeUltraBoost", new[] { "ultraShow", "ultraHide" })))));
            string[] skins = { "blue", "pink", "gold" };

            // Only the border, ball, jackpot paddle and drop tube get sizes, and the Tubes
            // container holds TubesCount tubes built by index.
            return Container("root",
                Sized(Container("Border"), 400, 600), Sized(Container("Ball"), 20, 20), Sized(Container("JackpotPaddle"), 80, 10),
                States("JackpotPaddleUpper", new[] { "init", "jackpot" }), Sized(Container("DropTube"), 60, 40),
                Container("DropPointMin"), Container("DropPointMax"), Container("JackpotObstacle"),
                Container("PinObstacles", Container("pin")), Container("RoundObstacles"), Container("LineObstacles"),
                Container("TubeSeparators"), Container("ClearObstacles"),
                Container("Tubes", Enumerable.Range(0, PachinkoMiniGameScreen.TubesCount).Select(Tube).ToArray()),
                Container("TicketsHolder"), Node(new BitmapTextEditNode(game, null, 0), "PathNumberInput"), Container("PathInputContainer"),
                Text("TestInfo"), Text("JackpotValue"), Text("TicketsValue"), Node(new ProgressBarNode(game), "TicketsValueProgress"),
                Text("MinTicketsValueGold"), Text("MinTicketsValuePink"), Text("MinTicketsValueBlue"), Text("RequiredTickets"),
                Button("DropButton"), Button("InfoButton"), Button("CloseButton"), Button("CollectTicketsButton"),
                States("StartButton", new[] { "up", "dis" }), States("LeftSide", new[] { "leftShow", "leftHide" }),
                States("RightSide", new[] { "rightShow", "rightHide" }), States("LeftSideContent", new[] { "empty", "ultraBoost" }),
                States("DropBallSkin", skins), States("JackpotValueSkin", skins), States("MainBallSkin", skins),
                States("DropButtonHolder", new[] { "hide" }), States("TubesDimmingSound", new[] { "on" }), States("BackgroundMusic", new[] { "win" }));
        }

        [Fact]
        public void PachinkoScreenShowsTheZonesTubesAndOnTheDropDimsTheTubesOfOtherColours()
        {
            using var platform = new NullPlatform(new NullPlatformOptions());
            using var game = new SlotsGame(platform);
            SynchronizationContext.SetSynchronizationContext(null);
            // The host's factory builds the small scene a pot or extra pick control is made from:
            // an amount text and a pot with small, medium and large states.
            var host = new ContestTests.Host(() => Node(new ContainerNode(game), "root",
                Node(new BitmapTextNode(game, null), "AmountText"), WithStates(Node(new ControlNode(game), "Pot"), "small", "medium", "large")));
            var screen = new PachinkoMiniGameScreen(PachinkoScene(game));
            screen.Initialize();
            // Type ids cycle 1, 2, 3 over the twelve tubes and multipliers run 2 to 13, so tube 0
            // is type 1 while tubes 1 and 4 are type 2.
            var configuration = new UltraZoneConfiguration
            {
                BallTypeId = (int)BallTypes.Red,
                MinBlueValue = 1000, MinPinkValue = 2500, MinGoldValue = 5000,
                Tubes = Enumerable.Range(0, 12).Select(i => new TubeModel { TypeId = i % 3 + 1, Multiplier = i + 2 }).ToList()
            };
            // Tube 0 gets 3 rush picks, tube 1 a large pot and tube 4 the boost, each checked
            // below.
            configuration.Tubes[0].IsRushPicksAvalable = true;
            configuration.Tubes[0].RushPicksAmount = 3;
            configuration.Tubes[1].IsPotsAvailable = true;
            configuration.Tubes[1].PotPackageType = PotPackageType.Large;
            configuration.Tubes[4].IsBoost = true;

            using var controller = new PachinkoScreenController(host, null, game.FramePulse);
            controller.Init(screen, configuration, 300, 100, PachinkoOpeningType.ForTickets);

            // The 400 by 600 border comes back inset by 10 on every side: 380 by 580 at 10, 10.
            Assert.Equal(new RectangleF(10, 10, 380, 580), controller.Border);
            // A red ball is shown with the pink main ball skin.
            Assert.True(screen.SceneObject.FindById<ControlNode>("MainBallSkin").IsInState("pink"));
            // MinPinkValue 2500 is shortened to "2.5K", while the required 100 passed to Init is
            // shown as it is.
            Assert.Equal("2.5K", screen.MinTicketsValuePink.TextRenderer.Text);
            Assert.Equal("100", screen.SceneObject.FindById<BitmapTextNode>("RequiredTickets").TextRenderer.Text);
            // Each tube's text is its multiplier, 2 through 13 in tube order.
            Assert.Equal(Enumerable.Range(2, 12).Select(m => m.ToString()), controller.Tubes.Select(t => t.MultiplierText.TextRenderer.Text));
            // Tube 1, of type 2, takes the pink tube skin.
            Assert.True(controller.Tubes[1].Tube.FindById<ControlNode>("tubeSkin").IsInState("pink"));
            // The rush pick count of 3 shows in the single extra pick control placed in tube 0's
            // pot holder.
            Assert.Equal("3", controller.Tubes[0].PotHolder.Children.OfType<TubeExtraPickUiControl>().Single().SceneObject.FindById<BitmapTextNode>("AmountText").TextRenderer.Text);
            Assert.True(controller.Tubes[1].PotHolder.Children.OfType<TubePotUiControl>().Single().SceneObject.FindById<ControlNode>("Pot").IsInState("large"));
            // The boosted tube shows its ultra boost, and the left side switches to its ultra
            // boost content.
            Assert.True(controller.Tubes[4].Tube.FindById<ControlNode>("tubeUltraBoost").IsInState("ultraShow"));
            Assert.True(screen.SceneObject.FindById<ControlNode>("LeftSideContent").IsInState("ultraBoost"));

            var drops = 0;
            controller.DropClicked += () => drops++;
            controller.EnableDropButton();
            screen.DropButton.DoClick();
            screen.DropButton.DoClick();

            // Two clicks give one drop, so the button stops answering once a ball is dropped.
            Assert.Equal(1, drops);
            // After the drop, tube 0 of type 1 is dimmed while tube 1 of type 2, pink like the
            // ball, is not.
            Assert.True(controller.Tubes[0].Tube.FindById<ControlNode>("tubeAnimation").IsInState("dim"));
            Assert.False(controller.Tubes[1].Tube.FindById<ControlNode>("tubeAnimation").IsInState("dim"));

            // Landing on its corresponding tube, the boosted tube 4 plays the ultra win animation.
            controller.TubeWinAnimation(new DropBallDto { TubeId = 4, LandedOnCorrespondedTube = true });
            Assert.True(controller.Tubes[4].Tube.FindById<ControlNode>("tubeAnimation").IsInState("ultraWin"));
        }

        [Fact]
        public void ADisposedPachinkoControllerNoLongerHearsTheCloseButton()
        {
            using var platform = new NullPlatform(new NullPlatformOptions());
            using var game = new SlotsGame(platform);
            SynchronizationContext.SetSynchronizationContext(null);
            var screen = new PachinkoMiniGameScreen(PachinkoScene(game));
            screen.Initialize();
            // Host and configuration are null here; only the close button is used.
            var controller = new PachinkoScreenController(null, null, game.FramePulse);
            controller.Init(screen, null, 300, 100, PachinkoOpeningType.ForTickets);
            var closes = 0;
            controller.CloseClicked += () => closes++;
            controller.EnableCloseButton();
            screen.CloseButton.DoClick();

            controller.Dispose();
            // After Dispose this click is not counted, so the count stays at one.
            screen.CloseButton.DoClick();

            Assert.Equal(1, closes);
        }
    }
}
