/*
 * Runs the album tutorial as a swipeable set of pages with previous and next buttons. Initialize
 * counts the pages from the pages state machine, hands the reward, the end date and the last index
 * to the page factory, and wires the buttons. It then builds a table driven by an aggregator of
 * two navigation behaviours, and page changes from that aggregator are raised again as
 * PageIndexChanged. The base layout calls the Enable and Disable overrides, which switch each
 * button between its up and dis states. Initialize must run once, after the scene nodes are found
 * and before the popup is disposed.
 */
using System;
using ZALVETIA.Common.UI.UserInterface.Popups;
using ZALVETIA.Common.UserInterface.Popups;
using ZALVETIA.Common.UserInterface.Widgets.SwipeTable;
using Evtero;
using Evtero.Ext;
using Evtero.Fsm;
using Evtero.MVC;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Layout;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;

namespace ZALVETIA.Common.UI.UserInterface.CollectiblesCommon.Tutorial
{
    [DynamicSceneResource("{LantavexShow}/Tutorial/scene.object")]
    public class AlbumTutorialPopup : TutorialPopupLayout<AlbumTutorialPageItem, Unit>
    {
        private readonly AlbumTutorialPageFactory _pageFactory;
        private ScrollControlsBehaviorAggregator _behaviorAggregator;
        /// <summary>
        /// Passed to SetSwipeDuration, so page changes use a duration of zero.
        /// </summary>
        private const int SwipeDuration = 0;

        protected ProjectionBoundsNode _tutorialRoot;
        protected BoundsLayoutElementNode _pagesPlaceholder;
        protected WidgetNode _touchPage;
        protected ButtonNode _closeBtn;
        protected ControlNode _pages;
        protected ButtonNode _nextBtn;
        protected ButtonNode _prevBtn;

        public static class States
        {
            public const string Up = "up";
            public const string Page0 = "page0";
            public const string Page1 = "page1";
            public const string Page2 = "page2";
            public const string Page3 = "page3";
            public const string Page4 = "page4";
            public const string Page5 = "page5";
            public const string Page6 = "page6";
            public const string Page7 = "page7";
            public const string Dis = "dis";
        }

        public event Action<int> PageIndexChanged;

        public override OrientationInPortrait OrientationInPortrait => OrientationInPortrait.Landscape;

        public AlbumTutorialPopup(ContainerNode node,  ScreenManager screenManager, AlbumTutorialPageFactory pageFactory) 
            : base(node, screenManager, pageFactory)
        {
            _pageFactory = pageFactory;
        }

        public void Initialize(long albumReward, DateTime featureEndDate)
        {
            // The count of child states under the pages state machine is taken as the page count,
            // e.g. eight states page0 to page7 give LastPageIndex 7.
            var pagesCount = _pages.StateMachine.Children.Count;
            _pageFactory.LastPageIndex = pagesCount - 1;
            // The factory values are set before CreateTable so that pages built for the table
            // already see them.
            _pageFactory.AlbumReward = albumReward;
            _pageFactory.FeatureEndDate = featureEndDate;

            // These subscriptions are added on every call, so Initialize must be called only once.
            _prevBtn.Clicked += ClickPreviousButton;
            _nextBtn.Clicked += ClickNextButton;

            // The pattern names the pages state machine's states by index, which matches the page0
            // to page7 state names.
            var pageNavigator = new PageNavigationBehavior(_pages.StateMachine, "page{0}");
            var rewinder = new RewindOneNavigationBehavior(this, pagesCount);
            _behaviorAggregator = new ScrollControlsBehaviorAggregator(rewinder, pageNavigator);
            // Page changes from the aggregator reach PageIndexChanged listeners through
            // PageChanged.
            _behaviorAggregator.CurrentPageIndexChanged += PageChanged;

            // The table is sized to the placeholder's bounding rectangle and holds one item per
            // page.
            this.CreateTable<object, AlbumTutorialPageItem>(_behaviorAggregator, _pagesPlaceholder.BoundingRect.Size(), _pagesPlaceholder, pagesCount);
            SetSwipeDuration(SwipeDuration);
        }

        protected override void EnableNextButton()
        {
            NextBtn_Up();
        }

        protected override void DisableNextButton()
        {
            NextBtn_Dis();
        }

        protected override void EnablePreviousButton()
        {
            PrevBtn_Up();
        }

        protected override void DisablePreviousButton()
        {
            PrevBtn_Dis();
        }

        private void PageChanged(int index)
        {
            PageIndexChanged?.Invoke(index);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Unsubscribes before disposing the aggregator; this path expects Initialize to
                // have created the aggregator.
                _behaviorAggregator.CurrentPageIndexChanged -= PageChanged;
                _behaviorAggregator.Dispose();
            }

            base.Dispose(disposing);
        }

        public void CloseBtn_Up()
        {
            _closeBtn.StateMachine.SendEvent("up");
        }

        public void Pages_Page0()
        {
            _pages.StateMachine.SendEvent("page0");
        }

        public void Pages_Page1()
        {
            _pages.StateMachine.SendEvent("page1");
        }

        public void Pages_Page2()
        {
            _pages.StateMachine.SendEvent("page2");
        }

        public void Pages_Page3()
        {
            _pages.StateMachine.SendEvent("page3");
        }

        public void Pages_Page4()
        {
            _pages.StateMachine.SendEvent("page4");
        }

        public void Pages_Page5()
        {
            _pages.StateMachine.SendEvent("page5");
        }

        public void Pages_Page6()
        {
            _pages.StateMachine.SendEvent("page6");
        }

        public void Pages_Page7()
        {
            _pages.StateMachine.SendEvent("page7");
        }

        public void NextBtn_Up()
        {
            _nextBtn.StateMachine.SendEvent("up");
        }

        public void NextBtn_Dis()
        {
            _nextBtn.StateMachine.SendEvent("dis");
        }

        public void PrevBtn_Up()
        {
            _prevBtn.StateMachine.SendEvent("up");
        }

        public void PrevBtn_Dis()
        {
            _prevBtn.StateMachine.SendEvent("dis");
        }

        protected override void InitializeComponents()
        {
            _tutorialRoot = _sceneObject.FindById<ProjectionBoundsNode>("tutorialRoot");
            _pagesPlaceholder = _tutorialRoot.FindById<BoundsLayoutElementNode>("pagesPlaceholder");
            _touchPage = _tutorialRoot.FindById<WidgetNode>("touchPage");
            _closeBtn = _tutorialRoot.FindById<ButtonNode>("CloseBtn");
            _pages = _tutorialRoot.FindById<ControlNode>("pages");
            _nextBtn = _tutorialRoot.FindById<ButtonNode>("nextBtn");
            _prevBtn = _tutorialRoot.FindById<ButtonNode>("prevBtn");

            base.InitializeComponents();
        }
    }
    // class AlbumTutorialPopup
}
// namespace ZALVETIA.Common.UI.UserInterface.CollectiblesCommon.Tutorial
