/*
 * Hosts the user-center bonus buttons as pages of a swipe table, with previous and next arrows and
 * one indicator dot per page. Buttons and dots are added through AddButton, then Initialize builds
 * the table sized to the button count at that moment. A pluggable behavior picks the starting page
 * and raises Elapsed, which this control turns into ScrollToNext or ScrollToPrevious. Arrow clicks
 * are forwarded as NextClicked and PreviousClicked. SetNextState and SetPreviousState flip the
 * automatic direction when an end is reached, so automatic scrolling goes back and forth.
 */
using ZALVETIA.Common.UserInterface.Widgets.SwipeTable;
using Evtero;
using Evtero.Components;
using Evtero.MVC;
using Index = Evtero.MVC.Index;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Layout;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Models;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;
using Slots.Common.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using Evtero.Fsm;
using Evtero.Ext;
using static ZALVETIA.Common.UI.UserInterface.UserCenter.BonusButtons.UserCenterBonusButtonsUiControl.States;

namespace ZALVETIA.Common.UI.UserInterface.UserCenter.BonusButtons
{
    [SceneResource("UserCenter/BottomPanel/bonusButtons.object", SceneAspect.Fhd)]
    public class UserCenterBonusButtonsUiControl : UiControl, IRewindOneNavigationControl, ISmoothScrollOneNavigationControl
    {
        /// <summary>
        /// Event names sent to the state machines of the arrow and tab-title nodes.
        /// </summary>
        public static class States
        {
            public const string Up = "up";
            public const string LegacyBonus = "LegacyBonus";
            public const string Hide = "hide";
        }

		public event Action NextClicked;
		public event Action PreviousClicked;
		public event Action ScrollToNext;
		public event Action ScrollToPrevious;

        /// <summary>
        /// Counts the factory's button list, which AddButton appends to and Dispose empties.
        /// </summary>
        public int ButtonsCount => _buttonsFactory.Buttons.Count;

        /// <summary>
        /// True for zero or one button, when there is no other page to navigate to.
        /// </summary>
        private bool _isNavElementsHidden => ButtonsCount < 2;

        private readonly UserCenterBonusButtonsFactory _buttonsFactory;
        private readonly IList<UserCenterBonusButtonDotItem> _dots = new List<UserCenterBonusButtonDotItem>();
        private IUserCenterBonusButtonsBehavior _bonusButtonsBehavior;

        private SwipeTable _swipeTable;
        /// <summary>
        /// Direction used when the behavior's timer elapses; SetNextState and SetPreviousState
        /// switch it at the ends of the list.
        /// </summary>
        private PageChangedDirection _autoPageChangedDirection;
        private const int MinSwipeItemsCount = 2;

        protected ControlNode _bonusButtonsHolder;
        protected LinearLayoutGroupNode _dotsPlaceholder;
        protected ButtonNode _btnPrev;
        protected ButtonNode _btnNext;
        protected ControlNode _tabTitle0;

        public UserCenterBonusButtonsUiControl(ContainerNode root, UserCenterBonusButtonsFactory buttonsFactory)
            : base(root)
        {
            _buttonsFactory = buttonsFactory;
        }

        /// <summary>
        /// Must run after every AddButton call, because the rewind behavior and the swipe table
        /// both take ButtonsCount as it is now, so buttons added later are not pages. The table is
        /// created before UpdateDots because UpdateDots reads its CurrentIndex.
        /// </summary>
        public void Initialize()
        {
            InitializeNavButtons();
            var rewindOneBehavior = new RewindOneNavigationBehavior(this, ButtonsCount);
            var smoothScrollOneBehavior = new SmoothScrollOneBehavior(this);

            var behaviorAggregator = new ScrollControlsBehaviorAggregator(rewindOneBehavior, smoothScrollOneBehavior);

            CreateTable<object, UserCenterBonusButtonItem>(behaviorAggregator, _bonusButtonsHolder.BoundingRect.Size(), _bonusButtonsHolder, ButtonsCount);

            UpdateDots();
        }

        /// <summary>
        /// The new behavior must be non-null, since it is used right away; the previous one is
        /// disposed first. If this is called before Initialize, the default index is computed but
        /// no table exists yet to apply it to.
        /// </summary>
        public void UpdateButtonsBehavior(IUserCenterBonusButtonsBehavior bonusButtonsBehavior)
        {
            _bonusButtonsBehavior?.Dispose();
            _bonusButtonsBehavior = bonusButtonsBehavior;

            var index = _bonusButtonsBehavior.GetDefaultButtonIndex(_buttonsFactory.Buttons);
            if (_swipeTable != null)
            {
                _swipeTable.CurrentIndex = index;
                UpdateDots();
            }
            // Subscribes to Elapsed on the new behavior and starts its switcher with the frame
            // pulse.
            InitButtonsSwitcher();
        }

        private void InitializeNavButtons()
        {
            _btnNext.Clicked += OnNextClicked;
            _btnPrev.Clicked += OnPrevClicked;
        }

        private void OnNextClicked()
        {
            NextClicked?.Invoke();
        }

        private void OnPrevClicked()
        {
            PreviousClicked?.Invoke();
        }

        private void CreateTable<TDataType, TViewType>(IScrollControlsBehavior controlsBehavior, Size itemSize,
            ContainerNode container, int pagesCount)
            where TDataType : class where TViewType : IDataView<TDataType>
        {
            // Binds the data type to the view type and builds each view through CreateUiControl,
            // so the pages are the factory's buttons.
            var dataViewBinding = new DataViewByIndexBinding();
            dataViewBinding.Bind<TDataType, TViewType>();
            dataViewBinding.RegisterViewFactory<TViewType>(CreateUiControl);

            _swipeTable = new SwipeTable(_sceneObject.Game, dataViewBinding, controlsBehavior, itemSize, pagesCount);

            _swipeTable.Initialize();

            _swipeTable.PageChanged += SwipeTableOnPageChanged;

            container.AddChild(_swipeTable.SceneView);
        }

        /// <summary>
        /// Uses the column of the index as the button position in the factory.
        /// </summary>
        private UserCenterBonusButtonItem CreateUiControl(Index index)
        {
            return _buttonsFactory.GetPage<UserCenterBonusButtonItem>(index.Column);
        }

        /// <summary>
        /// Refreshes the dots and resets the behavior's switcher on each page change the table
        /// reports.
        /// </summary>
        private void SwipeTableOnPageChanged(PageChangedDirection direction)
        {
            UpdateDots();
            _bonusButtonsBehavior?.ResetButtonSwitcher();
        }

        /// <summary>
        /// Turns off every shown dot, then lights the one whose Index equals the table's current
        /// page. If none matches, for example when no dots were added, all stay off.
        /// </summary>
        private void UpdateDots()
        {
            _dots.Where(d => d.Shown).ForEach(d => d.Shown = false);
            var dot = _dots.FirstOrDefault(d => d.Index == _swipeTable.CurrentIndex);
            if (dot != null)
            {
                dot.Shown = true;
            }
        }

        private void InitButtonsSwitcher()
        {
            _bonusButtonsBehavior.Elapsed += TimerOnElapsed;
            _bonusButtonsBehavior.InitButtonSwitcher(FramePulse);
        }

        private void TimerOnElapsed()
        {
            // Any other direction value sends no event.
            switch (_autoPageChangedDirection)
            {
                case PageChangedDirection.Increase:
					ScrollToNext?.Invoke();
                    break;
                case PageChangedDirection.Decrease:
					ScrollToPrevious?.Invoke();
                    break;
            }
        }

        public void AddButton(UserCenterBonusButtonItem button, UserCenterBonusButtonDotItem dotItem)
        {
            _buttonsFactory.Buttons.Add(button);

            // Dots are numbered in the order they are added, so the third dot gets Index 2 and
            // lines up with page 2.
            dotItem.Index = _dots.Count;
            _dots.Add(dotItem);
            _dotsPlaceholder.AddLayoutElementAsChild(dotItem);

            // Checked again on each add, so adding the second button reveals the arrows and dots.
            SetNavigationElementsState();
        }

        private void SetNavigationElementsState()
        {
			// With two or more buttons the arrows and dots are shown and the tab title gets Hide.
			// With zero or one button they are hidden and the tab title gets LegacyBonus.
			_btnPrev.Hidden = _btnNext.Hidden = _dotsPlaceholder.Hidden = _isNavElementsHidden;

			if (!_isNavElementsHidden)
            {
                TabTitle0_Hide();
            }
            else
            {
                TabTitle0_LegacyBonus();
            }
        }

		/// <summary>
		/// A false value turns automatic scrolling toward previous pages; true leaves the direction
		/// as it is.
		/// </summary>
		public void SetNextState(bool isEnabled)
        {
            if (!isEnabled)
            {
                _autoPageChangedDirection = PageChangedDirection.Decrease;
            }
        }

		/// <summary>
		/// Mirrors SetNextState: a false value turns automatic scrolling toward next pages.
		/// </summary>
		public void SetPreviousState(bool isEnabled)
        {
            if (!isEnabled)
            {
                _autoPageChangedDirection = PageChangedDirection.Increase;
            }
        }

        /// <summary>
        /// Disposes the behavior, the table and each button the factory holds, then empties the
        /// button and dot lists and removes the dot nodes, so ButtonsCount reads zero afterwards.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                _bonusButtonsBehavior?.Dispose();
                _swipeTable?.Dispose();
                _buttonsFactory.Buttons.ForEach(b => b.Dispose());
                _buttonsFactory.Buttons.Clear();
                _dots.Clear();
                _dotsPlaceholder.RemoveAllChildren();
            }
        }

        public void BtnPrev_Up()
        {
            _btnPrev.StateMachine.SendEvent(Up);
        }

        public void BtnNext_Up()
        {
            _btnNext.StateMachine.SendEvent(Up);
        }

        public void TabTitle0_LegacyBonus()
        {
            _tabTitle0.StateMachine.SendEvent(LegacyBonus);
        }

        public void TabTitle0_Hide()
        {
            _tabTitle0.StateMachine.SendEvent(Hide);
        }

        /// <summary>
        /// Resolves the scene nodes by id before the base initialization runs.
        /// </summary>
        protected override void InitializeComponents()
        {
            _bonusButtonsHolder = _sceneObject.FindById<ControlNode>("bonusButtonsHolder");
            _dotsPlaceholder = _sceneObject.FindById<LinearLayoutGroupNode>("dotsPlaceholder");
            _btnPrev = _sceneObject.FindById<ButtonNode>("btnPrev");
            _btnNext = _sceneObject.FindById<ButtonNode>("btnNext");
            _tabTitle0 = _sceneObject.FindById<ControlNode>("tabTitle0");
            base.InitializeComponents();
        }
    }
}
