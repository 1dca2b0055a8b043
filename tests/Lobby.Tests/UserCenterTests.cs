/*
 * Tests the user center's bonus buttons. BonusButtons builds the control's node tree from blank
 * nodes, gives every button a dot item in the same order, and initializes the control. Each test
 * then applies a behaviour that the factory picks from feature flags and a button count, and reads
 * which dots are shown. The second test steps the control's timer by hand through its manual frame
 * pulse.
 */
using Evtero;
using Evtero.Ext;
using Evtero.Platform.Null;
using Evtero.Scene.V3;
using Evtero.Layouts.Segments;
using Evtero.Scene.V3.Layout;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Screen;
using Xunit;
using ZALVETIA.Common.UI.UserInterface.UserCenter.BonusButtons;

namespace Lobby.Tests
{
    public class UserCenterTests
    {
        private static (UserCenterBonusButtonsUiControl control, UserCenterBonusButtonDotItem[] dots) BonusButtons(Game game,
            params UserCenterBonusButtonItem[] buttons)
        {
            // A blank scene with the buttons holder, the dots placeholder, the previous and next
            // buttons, and a title node with LegacyBonus and hide states.
            var scene = BlankScene.Node(new ContainerNode(game), "root",
                BlankScene.Node(new ControlNode(game), "bonusButtonsHolder"),
                BlankScene.Node(new LinearLayoutGroupNode(game, StrategyCollection.DefaultStrategyCollection[2], StrategyCollection.DefaultStrategyCollection[1]), "dotsPlaceholder"),
                BlankScene.Node(new ButtonNode(game), "btnPrev"),
                BlankScene.Node(new ButtonNode(game), "btnNext"),
                BlankScene.WithStates(BlankScene.Node(new ControlNode(game), "tabTitle0"), "LegacyBonus", "hide"));
            var control = new UserCenterBonusButtonsUiControl(scene, new UserCenterBonusButtonsFactory(null));
            ((UiControl)control).Initialize();
            var dots = new UserCenterBonusButtonDotItem[buttons.Length];
            for (int i = 0; i < buttons.Length; i++)
            {
                dots[i] = new UserCenterBonusButtonDotItem(BlankScene.Node(new BoundsLayoutElementNode(game), "dot",
                    BlankScene.WithStates(BlankScene.Node(new ControlNode(game), "dotStates"), "off", "on", "show", "hide")));
                dots[i].Initialize();
                // Button i is paired with dot i, so dot indexes follow the order of the buttons
                // passed in.
                control.AddButton(buttons[i], dots[i]);
            }
            control.Initialize();
            return (control, dots);
        }

        [Fact]
        public void BonusButtonsPutTheOwnedTimeTravelBonusInFrontAndMarkItsDot()
        {
            using var platform = new NullPlatform(new NullPlatformOptions());
            using var game = new DefaultGame(platform, 1);
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);

            var (control, dots) = BonusButtons(game,
                new GoddessWheelLobbyButtonUiControl(new ContainerNode(game)), new TtbButtonUiControl(new ContainerNode(game)));
            // The time travel bonus button is second, so owning it shows dot 1 and not dot 0.
            control.UpdateButtonsBehavior(new UserCenterBonusButtonsBehaviorFactory().GetBehavior(BonusButtonsBehaviorFlags.TtbOwning, 2));

            Assert.True(dots[1].Shown);
            Assert.False(dots[0].Shown);
        }

        [Fact]
        public void BonusButtonsOfSeveralFeaturesTurnByThemselvesOnTheTimer()
        {
            using var platform = new NullPlatform(new NullPlatformOptions());
            using var game = new DefaultGame(platform, 1);
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);

            var (control, dots) = BonusButtons(game, new GoddessWheelLobbyButtonUiControl(new ContainerNode(game)),
                new TtbButtonUiControl(new ContainerNode(game)), new GoddessWheelLobbyButtonUiControl(new ContainerNode(game)));
            control.UpdateButtonsBehavior(new UserCenterBonusButtonsBehaviorFactory()
                .GetBehavior(BonusButtonsBehaviorFlags.Gw | BonusButtonsBehaviorFlags.Awm, 3));
            Assert.True(dots[0].Shown);

            // The cast holds because this control's pulse is a manual one, which the test advances
            // itself.
            var pulse = (ManualFramePulse)control.FramePulse;
            // Each pulse passes 4001 in a single step, and each one that passes lets the timer
            // turn the buttons.
            pulse.Pulsate(1, 4001f);
            Assert.True(dots[1].Shown);
            pulse.Pulsate(2, 4001f);
            pulse.Pulsate(3, 4001f);
            Assert.True(dots[1].Shown);
            Assert.False(dots[2].Shown);
        }
    }
}
