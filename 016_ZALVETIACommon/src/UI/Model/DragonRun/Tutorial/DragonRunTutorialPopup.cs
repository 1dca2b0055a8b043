/*
 * Runs the landscape tutorial popup, whose pages are the states of the pages node. Initialize
 * hands the reward to the page factory, counts the pages and wires the prev, next and video
 * buttons. It then joins a page-state behavior and a rewind-one behavior in an aggregator, whose
 * page changes are re-raised as PageIndexChanged. The overridden enable and disable hooks set the
 * arrow buttons to up or dis. Dispose releases the aggregator.
 */
using System;
using ZALVETIA.Common.UI.UserInterface.Popups;
using ZALVETIA.Common.UserInterface;
using ZALVETIA.Common.UserInterface.Popups;
using ZALVETIA.Common.UserInterface.Widgets.SwipeTable;
using Evtero;
using Evtero.Ext;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Layout;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;

namespace ZALVETIA.Common.UI.Model.DragonRun.Tutorial
{
    [SceneResource(ResourcePath, SceneAspect.Release)]
    public class DragonRunTutorialPopup : TutorialPopupLayout<DragonRunTutorialPage,Unit>
    {
        private const string ResourcePath = "DragonRun/Tutorial/scene.object";
        /// <summary>
        /// The page{0} format passed to PageNavigationBehavior has the same shape as the Page0 to
        /// Page5 names here.
        /// </summary>
        public static class States
        {
            public const string Page0 = "page0";
            public const string Page1 = "page1";
            public const string Page2 = "page2";
            public const string Page3 = "page3";
            public const string Page4 = "page4";
            public const string Page5 = "page5";
            public const string Up = "up";
            public const string Dis = "dis";
        }

        /// <summary>
        /// Same instance as the one passed to the base constructor, kept so Initialize can set
        /// Reward on it.
        /// </summary>
        private readonly DragonRunTutorialPageFactory _pageFactory;
        
        protected BoundsLayoutElementNode _pagesPlaceholder;
        protected WidgetNode _touchPage;
        protected ControlNode _pages;
        protected ButtonNode _prevBtn;
        protected ButtonNode _nextBtn;
        protected ButtonNode _closeBtn;
        protected ButtonNode _videoBtn;
        private ScrollControlsBehaviorAggregator _behaviorAggregator;

        private const int SwipeDuration = 0;

        public override OrientationInPortrait OrientationInPortrait => OrientationInPortrait.Landscape;

        public event Action<int> PageIndexChanged;
        public event Action VideoTutorialBtnClicked;

        public DragonRunTutorialPopup(ContainerNode node, ScreenManager screenManager, DragonRunTutorialPageFactory pageFactory) : base(node, screenManager, pageFactory)
        {
            _pageFactory = pageFactory;
        }

        /// <summary>
        /// Uses _pages and the buttons, so it needs InitializeComponents to have run. Each call
        /// adds the button handlers again. Reward is stored before CreateTable so that the reward
        /// page gets it.
        /// </summary>
        public void Initialize(long reward)
        {
            _pageFactory.Reward = reward;
            // The page count is the number of child states in the pages state machine, so adding a
            // page means adding a state there. With states page0 to page5, pagesCount is 6.
            var pagesCount = _pages.StateMachine.Children.Count;

            _prevBtn.Clicked += ClickPreviousButton;
            _nextBtn.Clicked += ClickNextButton;
            _videoBtn.Clicked += () => VideoTutorialBtnClicked?.Invoke(); 

            var pageNavigationBehavior = new PageNavigationBehavior(_pages.StateMachine, "page{0}");
            var rewindOneNavigationBehavior = new RewindOneNavigationBehavior(this, pagesCount);

            // Page-index changes from the aggregator reach PageIndexChanged through PageChanged.
            _behaviorAggregator = new ScrollControlsBehaviorAggregator(rewindOneNavigationBehavior, pageNavigationBehavior);
            _behaviorAggregator.CurrentPageIndexChanged += PageChanged;

            CreateTable<object, DragonRunTutorialPage>(_behaviorAggregator, _pagesPlaceholder.BoundingRect.Size(), _pagesPlaceholder, pagesCount);
            
            SetSwipeDuration(SwipeDuration);
        }

        /// <summary>
        /// Enabling sends up and disabling sends dis, for both the next and the previous button.
        /// </summary>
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
        
        /// <summary>
        /// Unhooks PageChanged and disposes the aggregator only when disposing. The aggregator
        /// exists only after Initialize. Base disposal runs in both cases.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _behaviorAggregator.CurrentPageIndexChanged -= PageChanged;
                _behaviorAggregator.Dispose();
            }
            
            base.Dispose(disposing);
        }
        
        /// <summary>
        /// Pages_Page0 to Pages_Page5 and the button wrappers below each send one fixed event. They
        /// don't call the navigation behaviors.
        /// </summary>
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

        public void PrevBtn_Up()
        {
            _prevBtn.StateMachine.SendEvent("up");
        }

        public void PrevBtn_Dis()
        {
            _prevBtn.StateMachine.SendEvent("dis");
        }

        public void NextBtn_Up()
        {
            _nextBtn.StateMachine.SendEvent("up");
        }

        public void NextBtn_Dis()
        {
            _nextBtn.StateMachine.SendEvent("dis");
        }

        public void CloseBtn_Up()
        {
            _closeBtn.StateMachine.SendEvent("up");
        }

        public void VideoBtn_Up()
        {
            _videoBtn.StateMachine.SendEvent("up");
        }

        /// <summary>
        /// The ids are used as the scene spells them, including the capitalised CloseBtn and
        /// VideoBtn. base.InitializeComponents runs after all fields are set.
        /// </summary>
        protected override void InitializeComponents()
        {
            _pagesPlaceholder = _sceneObject.FindById<BoundsLayoutElementNode>("pagesPlaceholder");
            _touchPage = _sceneObject.FindById<WidgetNode>("touchPage");
            _pages = _sceneObject.FindById<ControlNode>("pages");
            _prevBtn = _sceneObject.FindById<ButtonNode>("prevBtn");
            _nextBtn = _sceneObject.FindById<ButtonNode>("nextBtn");
            _closeBtn = _sceneObject.FindById<ButtonNode>("CloseBtn");
            _videoBtn = _sceneObject.FindById<ButtonNode>("VideoBtn");
        
            base.InitializeComponents();
        }

    }
}
