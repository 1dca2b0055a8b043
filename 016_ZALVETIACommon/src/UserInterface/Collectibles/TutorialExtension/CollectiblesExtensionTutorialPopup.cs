/*
 * Runs the collectibles tutorial extension popup in the same way as the main tutorial popup, but
 * with its own scene, its own page types and four page buttons. InitializeComponents finds the
 * scene nodes. PostInitialize then stores the reward on the extension page factory, derives the
 * page count from the pages state machine, wires the arrow clicks, and builds the swipe table with
 * combined rewind and page-state behaviors. The Enable and Disable overrides map arrow
 * availability onto show and hide states. The remaining public methods each fire a single named
 * event on a node's state machine.
 */
using Slots.Common.Screen;
using ZALVETIA.Common.UI.UserInterface.Popups;
using Evtero.Scene.V3;
using ZALVETIA.Common.UserInterface.Widgets.SwipeTable;
using Slots.Common.Scene.Resources;
using Evtero.Scene.V3.Widgets;
using Evtero.Fsm;
using Evtero;

namespace ZALVETIA.Common.UserInterface.Collectibles.TutorialExtension
{
    [SceneResource ("Collectibles/TutorialExtension/TutorialExtension@.object")]
    public class CollectiblesExtensionTutorialPopup : TutorialPopupAspected<CollectiblesPageExtensionTutorialItem>
    {
        /// <summary>
        /// Names sent to the scene state machines; the pages states stop at page3, matching the
        /// four page buttons found in InitializeComponents.
        /// </summary>
        public static class States
        {
            public const string Page0 = "page0";
            public const string Page1 = "page1";
            public const string Page2 = "page2";
            public const string Page3 = "page3";
            public const string Up = "up";
            public const string ShowPrevArrow = "showPrevArrow";
            public const string HidePrevArrow = "hidePrevArrow";
            public const string ShowNextArrow = "showNextArrow";
            public const string HideNextArrow = "hideNextArrow";
        }

        /// <summary>
        /// Concrete factory kept so that Reward can be assigned before any page is created.
        /// </summary>
        private readonly CollectiblesTutorialExtensionPageFactory _pageFactory;

        /// <summary>
        /// Handed to SetSwipeDuration once the table exists; this class never assigns it.
        /// </summary>
        private int _swipeDuration;

        protected WidgetNode _pageHolder;

        /// <summary>
        /// Its state machine supplies the page count and receives the page{n} events while the user
        /// swipes.
        /// </summary>
        protected ControlNode _pages;

        protected ControlNode _navigationStatesPrev;

        protected ControlNode _navigationStatesNext;

        protected ButtonNode _closeBtn;

        protected ButtonNode _btnPage4;

        protected ButtonNode _btnPage3;

        protected ButtonNode _btnPage2;

        protected ButtonNode _btnPage1;

        protected ButtonNode _btnPrev;

        protected ButtonNode _btnNext;

        public CollectiblesExtensionTutorialPopup (
            ContainerNode node, 
            ScreenManager screenManager,
            CollectiblesTutorialExtensionPageFactory pageFactory
            ) : base(node, screenManager, pageFactory)
        {
            _pageFactory = pageFactory;
        }

        /// <summary>
        /// Requires InitializeComponents to have run, since every node used here is set there.
        /// Reward goes on the factory before CreateTable, so page 0 is built with it.
        /// </summary>
        public void PostInitialize (long reward)
        {
            _pageFactory.Reward = reward;

            // Children of the pages state machine, for example page0 to page3, give a count of 4
            // rows for the table.
            var pageCount = _pages.StateMachine.Children.Count;

            // Running this method twice would subscribe both handlers twice, so each click would
            // then move two pages.
            _btnPrev.Clicked += ClickPreviousButton;
            _btnNext.Clicked += ClickNextButton;

            // The "page{0}" format with index 1 produces "page1", equal to States.Page1, which
            // ties table position to the named pages states.
            PageNavigationBehavior pageNavigationBehavior = new PageNavigationBehavior (
                _pages.StateMachine, "page{0}");
            RewindOneNavigationBehavior rewindOneNavigationBehavior = new RewindOneNavigationBehavior (this, pageCount);
            // The two behaviors are combined so the table sees them as one scroll-controls
            // behavior.
            ScrollControlsBehaviorAggregator scrollControlsBehaviorAggregator = 
                new ScrollControlsBehaviorAggregator (new IScrollControlsBehavior []{
                rewindOneNavigationBehavior,
                pageNavigationBehavior
            });

            // Pages take the page holder's bounding size, and the factory given to the base
            // constructor builds one page per counted state.
            CreateTable<object, CollectiblesPageExtensionTutorialItem> (
                scrollControlsBehaviorAggregator,
                _pageHolder.BoundingRect.Size(), 
                _pageHolder,
                pageCount);

            SetSwipeDuration (_swipeDuration);
        }

        /// <summary>
        /// The base's requests to enable or disable paging become arrow show and hide states; click
        /// handlers are left attached.
        /// </summary>
        protected override void EnablePreviousButton ()
        {
            NavigationStatesPrev_ShowPrevArrow ();
        }

        protected override void DisablePreviousButton ()
        {
            NavigationStatesPrev_HidePrevArrow ();
        }

        protected override void EnableNextButton ()
        {
            NavigationStatesNext_ShowNextArrow ();
        }

        protected override void DisableNextButton ()
        {
            NavigationStatesNext_HideNextArrow ();
        }

        #region ControlNode Callbacks

        public void Pages_Page0 ()
        {
            _pages.StateMachine.SendEvent (States.Page0);
        }

        public void Pages_Page1 ()
        {
            _pages.StateMachine.SendEvent (States.Page1);
        }

        public void Pages_Page2 ()
        {
            _pages.StateMachine.SendEvent (States.Page2);
        }

        public void Pages_Page3 ()
        {
            _pages.StateMachine.SendEvent (States.Page3);
        }

        /// <summary>
        /// The page buttons only get their up event sent from here; no click handling is attached
        /// to them in this class.
        /// </summary>
        public void BtnPage4_Up ()
        {
            _btnPage4.StateMachine.SendEvent (States.Up);
        }

        public void BtnPage3_Up ()
        {
            _btnPage3.StateMachine.SendEvent (States.Up);
        }

        public void BtnPage2_Up ()
        {
            _btnPage2.StateMachine.SendEvent (States.Up);
        }

        public void BtnPage1_Up ()
        {
            _btnPage1.StateMachine.SendEvent (States.Up);
        }

        public void NavigationStatesPrev_ShowPrevArrow ()
        {
            _navigationStatesPrev.StateMachine.SendEvent (States.ShowPrevArrow);
        }

        public void NavigationStatesPrev_HidePrevArrow ()
        {
            _navigationStatesPrev.StateMachine.SendEvent (States.HidePrevArrow);
        }

        public void BtnPrev_Up ()
        {
            _btnPrev.StateMachine.SendEvent (States.Up);
        }

        public void NavigationStatesNext_ShowNextArrow ()
        {
            _navigationStatesNext.StateMachine.SendEvent (States.ShowNextArrow);
        }

        public void NavigationStatesNext_HideNextArrow ()
        {
            _navigationStatesNext.StateMachine.SendEvent (States.HideNextArrow);
        }

        public void BtnNext_Up ()
        {
            _btnNext.StateMachine.SendEvent (States.Up);
        }

        public void CloseBtn_Up ()
        {
            _closeBtn.StateMachine.SendEvent (States.Up);
        }

        #endregion

        #region SceneObjectController implementation

        /// <summary>
        /// The pages node and the navigation-state nodes are looked up before the buttons, because
        /// the buttons are found inside those nodes.
        /// </summary>
        protected override void InitializeComponents ()
        {
            _pageHolder = _sceneObject.FindById<WidgetNode> ("PageHolder");
            _pages = _sceneObject.FindById<ControlNode> ("pages");
            _navigationStatesPrev = _sceneObject.FindById<ControlNode> ("navigationStatesPrev");
            _navigationStatesNext = _sceneObject.FindById<ControlNode> ("navigationStatesNext");
            _closeBtn = _sceneObject.FindById<ButtonNode> ("CloseBtn");
            _btnPage4 = _pages.FindById<ButtonNode> ("btnPage4");
            _btnPage3 = _pages.FindById<ButtonNode> ("btnPage3");
            _btnPage2 = _pages.FindById<ButtonNode> ("btnPage2");
            _btnPage1 = _pages.FindById<ButtonNode> ("btnPage1");
            _btnPrev = _navigationStatesPrev.FindById<ButtonNode> ("btnPrev");
            _btnNext = _navigationStatesNext.FindById<ButtonNode> ("btnNext");

            base.InitializeComponents ();
        }

        #endregion
    }
}
