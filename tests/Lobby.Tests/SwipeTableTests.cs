/*
 * Drives widgets with placeholder scenes. The first test feeds a fake button pair and a page state
 * machine to a SwipeTable through a behaviour aggregator. Button clicks then move the current
 * page, set the buttons' enabled states at the ends, raise PageChanged and the aggregator's index
 * event, and switch the page state. A swipe duration of zero makes each move finish at once, so
 * assertions follow the clicks directly. The second test checks that a tutorial popup kept
 * landscape is scaled, centred and turned on a portrait screen.
 */
using System;
using System.Collections.Generic;
using Evtero;
using Evtero.Ext;
using Evtero.Platform.Null;
using Evtero.Scene.V3;
using Slots.Common.Models;
using Slots.Common.Scene;
using Slots.Common.Screen;
using ZALVETIA.Common.UI.Model.SceneBehaviors;
using ZALVETIA.Common.UI.UserInterface.Popups;
using ZALVETIA.Common.UserInterface.Popups;
using ZALVETIA.Common.UserInterface.Widgets.SwipeTable;

namespace Lobby.Tests
{
    public class SwipeTableTests
    {
        /// <summary>
        /// The smallest page the binding can build; it ignores its data.
        /// </summary>
        private class Page : ScrollItemUiControl, IDataView<object>
        {
            public Page(AbstractNode root) : base(root)
            {
            }

            public void SetData(object model)
            {
            }
        }

        /// <summary>
        /// A popup's next and previous buttons, as the tutorial popups hand them to the table.
        /// </summary>
        private class Buttons : IRewindOneNavigationControl
        {
            public event Action NextClicked;
            public event Action PreviousClicked;
            public bool NextEnabled { get; private set; }
            public bool PreviousEnabled { get; private set; }
            public void SetNextState(bool isEnabled) => NextEnabled = isEnabled;
            public void SetPreviousState(bool isEnabled) => PreviousEnabled = isEnabled;
            public void ClickNext() => NextClicked?.Invoke();
            public void ClickPrevious() => PreviousClicked?.Invoke();
        }

        [Fact]
        public void TheButtonsMoveTheTablesPagesAndThePagesStateMachineFollows()
        {
            using var platform = new NullPlatform(new NullPlatformOptions());
            using var game = new DefaultGame(platform, 1);
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);

            var binding = new DataViewByIndexBinding();
            binding.Bind<object, Page>();
            // Each page is a blank node named "page" plus its column, for example "page2" for the
            // third.
            binding.RegisterViewFactory<Page>(index => new Page(BlankScene.Node(new ContainerNode(game), "page" + index.Column)));
            var buttons = new Buttons();
            // The "page{0}" format below turns index 1 into the state "page1".
            var pageStates = BlankScene.WithStates(new ControlNode(game), "page0", "page1", "page2");
            // The aggregator joins button navigation over 3 pages with the page state machine.
            var aggregator = new ScrollControlsBehaviorAggregator(new RewindOneNavigationBehavior(buttons, 3),
                new PageNavigationBehavior(pageStates.StateMachine, "page{0}"));
            var shown = new List<int>();
            aggregator.CurrentPageIndexChanged += shown.Add;
            // Three pages of 100×50, with false meaning not looped (contrast the looped table
            // further down).
            var table = new SwipeTable(game, binding, aggregator, new Size(100, 50), 3, false);
            var directions = new List<PageChangedDirection>();
            table.PageChanged += directions.Add;
            table.SetSwipeDuration(0);
            table.Initialize();

            var pages = (ContainerNode)table.SceneView.Children[0];
            Assert.Equal(3, pages.Children.Count);
            // Pages sit side by side 100 apart, so the third page is at 2 × 100 = 200.
            Assert.Equal(200, pages.Children[2].TransformModel.Position.X);
            Assert.True(buttons.NextEnabled);
            Assert.False(buttons.PreviousEnabled);
            Assert.True(pageStates.IsInState("page0"));

            // Only two of these three clicks move the table. The third comes at the last page and
            // changes nothing.
            buttons.ClickNext();
            buttons.ClickNext();
            buttons.ClickNext();
            Assert.Equal(2, table.CurrentIndex);
            Assert.False(buttons.NextEnabled);
            Assert.True(buttons.PreviousEnabled);
            Assert.True(pageStates.IsInState("page2"));
            // The strip shifts by −(2 × 100) to show the third page.
            Assert.Equal(-200, pages.TransformModel.Position.X);

            buttons.ClickPrevious();
            // The no-op third click raised no event, so the list is 1, 2 and then 1 from previous.
            Assert.Equal(new[] { 1, 2, 1 }, shown);
            Assert.Equal(new[] { PageChangedDirection.Next, PageChangedDirection.Next, PageChangedDirection.Previous }, directions);
            Assert.True(pageStates.IsInState("page1"));

            // A looped table goes on from the last page to the first.
            var looped = new SwipeTable(game, binding, null, new Size(100, 50), 3);
            looped.SetSwipeDuration(0);
            looped.Initialize();
            looped.CurrentIndex = 2;
            // Index 3 wraps to 0 on a table of 3 pages.
            looped.CurrentIndex = 3;
            Assert.Equal(0, looped.CurrentIndex);
        }

        private class LandscapeTutorial : TutorialPopupLayout<ScrollItemUiControl, Unit>
        {
            public LandscapeTutorial(ContainerNode node, ScreenManager screenManager)
                : base(node, screenManager, null)
            {
            }

            /// <summary>
            /// Keeps the popup landscape even when the screen is portrait.
            /// </summary>
            public override OrientationInPortrait OrientationInPortrait => OrientationInPortrait.Landscape;
        }

        [Fact]
        public void ATutorialPopupThatStaysLandscapeIsScaledCentredAndTurnedOnAPortraitScreen()
        {
            using var platform = new NullPlatform(new NullPlatformOptions());
            using var game = new DefaultGame(platform, 1);
            // A portrait screen, 600 wide and 1000 high.
            var screen = new ScreenManager { CoordinateSystem = new Rectangle(0, 0, 600, 1000) };
            var popup = new LandscapeTutorial(BlankScene.Node(new ContainerNode(game), "root"), screen);
            popup.BoundingRect = new Rectangle(0, 0, 1200, 600);

            popup.AttachBehavior(new ScalableLayoutBehavior(screen));
            popup.AttachBehavior(new CenterOnScreenLayoutBehavior(screen));
            popup.AttachBehavior(new ChangeOrientationLayoutBehavior(screen));

            // The numbers match scaling and centring on the unturned 600×1000 screen. The scale is
            // 600/1200 = 0.5, so the popup is 600×300, and it sits at y = (1000 − 300)/2 = 350.
            // The popup is then turned 90°.
            Assert.Equal(new Vector2D(0.5f, 0.5f), popup.TransformModel.Scale);
            Assert.Equal(new Vector2D(0, 350), popup.TransformModel.Position);
            Assert.Equal(90f, popup.TransformModel.Angle, 3);

            screen.CoordinateSystem = new Rectangle(0, 0, 1000, 600);
            // After the screen becomes landscape, a fresh orientation behaviour leaves the popup
            // unturned.
            popup.AttachBehavior(new ChangeOrientationLayoutBehavior(screen));
            Assert.Equal(0f, popup.TransformModel.Angle);
        }
    }
}
