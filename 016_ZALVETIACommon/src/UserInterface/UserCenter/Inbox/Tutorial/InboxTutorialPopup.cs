/*
 * Builds the inbox tutorial popup. It finds its nodes, hooks the next, previous and learn-more
 * buttons, and creates a swipe table with one page per child of the pages state machine. Page
 * changes go through an aggregate of a page-state behavior and a step-by-one behavior. The four
 * button overrides send 'up' or 'dis' to each arrow button's state machine.
 */
using System;
using ZALVETIA.Common.UI.UserInterface.Popups;
using ZALVETIA.Common.UserInterface.Popups;
using ZALVETIA.Common.UserInterface.Widgets.SwipeTable;
using Evtero;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;

namespace ZALVETIA.Common.UserInterface.UserCenter.Inbox.Tutorial
{
    [SceneResource("UserInbox/Tutorial/scene.object")]
    public class InboxTutorialPopup : TutorialPopupLayout<InboxTutorialPageUiControl, Unit>, IInboxTutorialPopup
    {
        public event Action LearnBtnClicked;

        protected ControlNode _pages;
        protected WidgetNode _pagesPlaceholder;
        protected ButtonNode _nextBtn;
        protected ButtonNode _prevtBtn;
        protected ButtonNode _closeBtn;
        protected ButtonNode _learnMoreBtn;

        public InboxTutorialPopup(ContainerNode root, ScreenManager screenManager, ITutorialPageFactory pageFactory)
            : base(root, screenManager, pageFactory)
        {
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();

            // Next and previous clicks go to the base layout's handlers; learn-more is only
            // re-raised as LearnBtnClicked.
            _nextBtn.Clicked += ClickNextButton;
            _prevtBtn.Clicked += ClickPreviousButton;
            _learnMoreBtn.Clicked += () => { LearnBtnClicked?.Invoke(); };

            // The page count follows the scene, e.g. five children give five table pages.
            var pageCount = _pages.StateMachine.Children.Count;
            // The 'page{0}' pattern matches the page0 to page4 event names used below.
            var pageNavigationBehavior = new PageNavigationBehavior(_pages.StateMachine, "page{0}");
            // Given this popup as its control together with the page count.
            var rewindOneNavigationBehavior = new RewindOneNavigationBehavior(this, pageCount);
            var navigationBehavior = new ScrollControlsBehaviorAggregator(rewindOneNavigationBehavior, pageNavigationBehavior);

            // The table is sized to the placeholder's bounding rectangle and placed inside it.
            CreateTable<object, InboxTutorialPageUiControl>(
                navigationBehavior,
                new Size(_pagesPlaceholder.BoundingRect.Width, _pagesPlaceholder.BoundingRect.Size().Height),
                _pagesPlaceholder,
                pageCount);
        }

        #region Overrides of TutorialPopupLayout<InboxTutorialPageUiControl, Unit>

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
            PrevtBtn_Up();
        }

        protected override void DisablePreviousButton()
        {
            PrevtBtn_Dis();
        }

        #endregion

        /// <summary>
        /// Direct page events; their ids follow the same 'page{0}' pattern given to the navigation
        /// behavior.
        /// </summary>
        public void Pages_Page0() { _pages.StateMachine.SendEvent("page0"); }
        public void Pages_Page1() { _pages.StateMachine.SendEvent("page1"); }
        public void Pages_Page2() { _pages.StateMachine.SendEvent("page2"); }
        public void Pages_Page3() { _pages.StateMachine.SendEvent("page3"); }
        public void Pages_Page4() { _pages.StateMachine.SendEvent("page4"); }
        public void NextBtn_Up() { _nextBtn.StateMachine.SendEvent("up"); }
        public void NextBtn_Dis() { _nextBtn.StateMachine.SendEvent("dis"); }
        public void PrevtBtn_Up() { _prevtBtn.StateMachine.SendEvent("up"); }
        public void PrevtBtn_Dis() { _prevtBtn.StateMachine.SendEvent("dis"); }
        public void CloseBtn_Up() { _closeBtn.StateMachine.SendEvent("up"); }
        public void LearnMoreBtn_Up() { _learnMoreBtn.StateMachine.SendEvent("up"); }

        protected override void InitializeComponents()
        {
            // Every node is searched directly from the scene root, before base initialization
            // runs.
            _pages = _sceneObject.FindById<ControlNode>("pages");
            _pagesPlaceholder = _sceneObject.FindById<WidgetNode>("pagesPlaceholder");
            _nextBtn = _sceneObject.FindById<ButtonNode>("nextBtn");
            _prevtBtn = _sceneObject.FindById<ButtonNode>("prevtBtn");
            _closeBtn = _sceneObject.FindById<ButtonNode>("CloseBtn");
            _learnMoreBtn = _sceneObject.FindById<ButtonNode>("LearnMoreBtn");

            base.InitializeComponents();
        }

        /// <summary>
        /// Event names sent by the methods above: five page events plus the button 'up' and 'dis'
        /// events.
        /// </summary>
        public static class States
        {
            public const string Page0 = "page0";
            public const string Page1 = "page1";
            public const string Page2 = "page2";
            public const string Page3 = "page3";
            public const string Page4 = "page4";
            public const string Up = "up";
            public const string Dis = "dis";
        }
    }
}
