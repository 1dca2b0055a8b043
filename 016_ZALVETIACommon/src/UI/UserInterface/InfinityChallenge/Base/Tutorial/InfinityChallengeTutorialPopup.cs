/*
 * Builds a paged tutorial popup. InitializeComponents looks up the scene nodes, and OnInitialize
 * wires the buttons. Initialize then gives the page factory the image manager and reward and
 * builds the swipe table inside the placeholder. The page count is read from the children of the
 * "pages" node's state machine, and that same state machine drives the page navigation. The base
 * layout calls the Enable/Disable overrides to switch the next and previous buttons between their
 * "up" and "dis" states. Closing returns Unit.Nothing.
 */
using System;
using Evtero;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;
using ZALVETIA.Common.Model.Challenges;
using ZALVETIA.Common.Model.Challenges.Infinity;
using ZALVETIA.Common.UI.UserInterface.Popups;
using ZALVETIA.Common.UserInterface.Widgets.SwipeTable;

namespace ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.Tutorial
{
    /// <summary>
    /// The board challenges' tutorial: its pages (one a state of "pages", each made by the running
    /// board game's factory with the board's reward) turned by the next and previous buttons, the
    /// learn more button asking for the video, the close button closing it. Scene path and node
    /// names in the inbox tutorial's form (invented).
    /// </summary>
    [SceneResource("FourElementsInfinity/Tutorial/scene.object")]
    public class InfinityChallengeTutorialPopup : TutorialPopupLayout<InfinityChallengeTutorialUiControlBase, Unit>, IInfinityChallengeTutorialPopup
    {
        /// <summary>
        /// The same factory is also handed to the base constructor. It is kept here so that
        /// Initialize can set its image manager and reward.
        /// </summary>
        private readonly InfinityChallengeTutorialPageFactory _pageFactory;

        protected ControlNode _pages;
        protected WidgetNode _pagesPlaceholder;
        protected ButtonNode _nextBtn;
        protected ButtonNode _prevBtn;
        protected ButtonNode _closeBtn;
        protected ButtonNode _learnMoreBtn;

        public event Action LearnVideoOpen;

        public InfinityChallengeTutorialPopup(ContainerNode root, ScreenManager screenManager, InfinityChallengeTutorialPageFactory pageFactory)
            : base(root, screenManager, pageFactory)
        {
            _pageFactory = pageFactory;
        }

        /// <summary>
        /// The pages are made once their reward is known.
        /// </summary>
        public void Initialize(IChallengesImageManager imageManager, BoardReward reward)
        {
            // Both values are set before CreateTable, so any page the factory builds during table
            // creation can read them.
            _pageFactory.ChallengesImageManager = imageManager;
            _pageFactory.BoardReward = reward;
            // Initialize reads nodes that only InitializeComponents fills, so it must run after
            // creation. The factory in this program creates the popup before calling Initialize.
            // The count is the number of child states, so three child states give a three-page
            // table.
            var pageCount = _pages.StateMachine.Children.Count;
            // The same count goes to the rewind behavior and, as the table size, to CreateTable.
            // The pages' state machine is passed with the pattern "page{0}", whose placeholder
            // takes a page number.
            var navigationBehavior = new ScrollControlsBehaviorAggregator(new RewindOneNavigationBehavior(this, pageCount),
                new PageNavigationBehavior(_pages.StateMachine, "page{0}"));
            // The table takes its width and height from the placeholder's bounding rect and is
            // created inside the placeholder.
            CreateTable<object, InfinityChallengeTutorialUiControlBase>(navigationBehavior,
                new Size(_pagesPlaceholder.BoundingRect.Width, _pagesPlaceholder.BoundingRect.Size().Height), _pagesPlaceholder, pageCount);
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
            _nextBtn.Clicked += ClickNextButton;
            _prevBtn.Clicked += ClickPreviousButton;
            // The popup closes with Unit.Nothing because it has no result to return.
            _closeBtn.Clicked += () => Close(Unit.Nothing);
            // If nothing subscribes to LearnVideoOpen, the click does nothing.
            _learnMoreBtn.Clicked += () => LearnVideoOpen?.Invoke();
        }

        /// <summary>
        /// These four overrides only send "up" or "dis" to the button's state machine. The base
        /// decides when each one is called.
        /// </summary>
        protected override void EnableNextButton() => _nextBtn.StateMachine.SendEvent("up");

        protected override void DisableNextButton() => _nextBtn.StateMachine.SendEvent("dis");

        protected override void EnablePreviousButton() => _prevBtn.StateMachine.SendEvent("up");

        protected override void DisablePreviousButton() => _prevBtn.StateMachine.SendEvent("dis");

        protected override void InitializeComponents()
        {
            _pages = _sceneObject.FindById<ControlNode>("pages");
            _pagesPlaceholder = _sceneObject.FindById<WidgetNode>("pagesPlaceholder");
            _nextBtn = _sceneObject.FindById<ButtonNode>("nextBtn");
            _prevBtn = _sceneObject.FindById<ButtonNode>("prevBtn");
            _closeBtn = _sceneObject.FindById<ButtonNode>("closeBtn");
            _learnMoreBtn = _sceneObject.FindById<ButtonNode>("learnMoreBtn");
            base.InitializeComponents();
        }
    }
}
