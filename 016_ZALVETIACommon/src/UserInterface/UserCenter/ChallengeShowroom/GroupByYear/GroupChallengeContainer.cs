/*
 * Extends the challenge container with a year picker made of a swipe table of prebuilt year views,
 * two step buttons and an optional swipe tooltip, plus a slot for the selected year's challenge
 * group. PostInitialize must run before Initialize, since Initialize sizes the navigation
 * behaviors and the table from the year list. Button clicks surface as NextClicked and
 * PreviousClicked, and year changes as YearChanged. Switching groups is a handoff:
 * AddNewGroupContainer stages the new group on top, RemoveCurrentGroupContainerAsync hides and
 * detaches the old one, and DisposeOldGroupContainer disposes it and promotes the staged group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ZALVETIA.Common.UserInterface.Widgets.SwipeTable;
using Evtero.Input;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Models;
using Slots.Common.Utils;
using XLog;
using Evtero;
using Evtero.Ext;

namespace ZALVETIA.Common.UserInterface.UserCenter.ChallengeShowroom.GroupByYear
{
    public abstract class GroupChallengeContainer : RewardChallengeContainer, IGroupChallengeContainer, IRewindOneNavigationControl
    {
        private static readonly Logger Log = LogManager.Default.GetLogger(typeof (GroupChallengeContainer).Name);

        /// <summary>
        /// The binding hands out these instances directly, and Dispose disposes each one.
        /// </summary>
        private IReadOnlyList<IDataView<object>> _years;
        private IYearSwipeTooltip _yearSwipeTooltip;
        private RewindOneNavigationBehavior _changeYearButtons;
        private GroupNavigationBehavior _selectedYearWatcher;

        private ScrollControlsBehaviorAggregator _navigationBehavior;
        private DataViewByIndexBinding _yearBinding;
        private YearSwipeTable _yearTable;

        public event Action NextClicked;
        public event Action PreviousClicked;
        public event Action<int> YearChanged;

        public int CurrentYearIndex
        {
            get { return _yearTable.CurrentIndex; }
        }

        protected IGroupContainer CurrentGroupContainer { get; private set; }
        /// <summary>
        /// Staged by AddNewGroupContainer and not yet promoted; a second call before promotion
        /// overwrites the reference.
        /// </summary>
        protected IGroupContainer NewGroupContainer { get; set; }

        public bool IsGroupContainerPresent
        {
            get { return CurrentGroupContainer != null; }
        }

        protected GroupChallengeContainer(AbstractNode rootNode) 
            : base(rootNode)
        {
        }

        /// <summary>
        /// Stores the years and, if a tooltip is given, parents it under the tooltip holder and
        /// shows it; with a null tooltip this and every later hide call are skipped.
        /// </summary>
        public void PostInitialize(IReadOnlyList<IDataView<object>> years, IYearSwipeTooltip yearSwipeTooltip)
        {
            _years = years;
            _yearSwipeTooltip = yearSwipeTooltip;

            //
            // NOTE: swipe tooltip can be null
            //

            if (_yearSwipeTooltip != null)
            {
                _swipeTooltipHolder.AddChild(_yearSwipeTooltip.Root);
                _yearSwipeTooltip.SwipeTooltip_Show();
            }
        }

        /// <summary>
        /// Direct cast, so a current group of another type throws InvalidCastException.
        /// </summary>
        protected T GetCurrentGroupContainer<T>() where T : IGroupContainer
        {
            return (T)CurrentGroupContainer;
        }

        #region Overrides of UiControl
  
        protected override void OnInitialize()
        {
            base.OnInitialize();

            // The down button raises NextClicked and the up button raises PreviousClicked.
            _yearDown.Clicked += () => { NextClicked?.Invoke(); };
            _yearUp.Clicked += () => { PreviousClicked?.Invoke(); };
            _yearPicker.Hidden = false;
        }
  
        #endregion
  
        #region Navigation
  
        public override void Initialize(INavigationAndLoadingControl rewardNavigationExecutor)
        {
            base.Initialize(rewardNavigationExecutor);

            _changeYearButtons = new RewindOneNavigationBehavior(this, _years.Count);
            _selectedYearWatcher = new GroupNavigationBehavior();
            _navigationBehavior = new ScrollControlsBehaviorAggregator(_changeYearButtons, _selectedYearWatcher);

            _selectedYearWatcher.YearChanged += yearIndex => { YearChanged?.Invoke(yearIndex); };

            _yearBinding = new DataViewByIndexBinding();
            _yearBinding.Bind<object, IDataView<object>>();
            // The row index maps straight into the year list, e.g. row 2 returns _years[2]; no new
            // view is built.
            _yearBinding.RegisterViewFactory<IDataView<object>>(index =>  _years[index.Row]);

            _yearTable = new YearSwipeTable(Game, _yearBinding, _navigationBehavior,
                new Evtero.Size(_yearHolder.BoundingRect.Size().Width, _yearHolder.BoundingRect.Size().Height),
                _years.Count,
                true);

            _yearTable.Initialize();

            _yearHolder.AddChild(_yearTable.SceneView);
        }

        /// <summary>
        /// Turns off the four reward navigation states through the base and pauses both year
        /// behaviors, which also makes YearSwipeUp and YearSwipeDown return early. Both year
        /// buttons are then put in their 'dis' state.
        /// </summary>
        public override void DisableNavigation()
        {
            base.DisableNavigation();

            _changeYearButtons.IsPaused = true;
            _selectedYearWatcher.IsPaused = true;

            SetNextState(false);
            SetPreviousState(false);
        }

        /// <summary>
        /// Resumes the button behavior, refreshes the table's scroll controls and only then resumes
        /// the year watcher, so the refresh runs while the watcher is still paused; the base reward
        /// navigation is not touched here.
        /// </summary>
        public virtual void EnableNavigation()
        {
            _changeYearButtons.IsPaused = false;
            _yearTable.UpdateScrollControls();
            _selectedYearWatcher.IsPaused = false;
        }

        public void SetNextState(bool isEnabled)
        {
            if (isEnabled)
            {
                YearDown_Up();
            }
            else
            {
                YearDown_Dis();
            }
        }

        public void SetPreviousState(bool isEnabled)
        {
            if (isEnabled)
            {
                YearUp_Up();
            }
            else
            {
                YearUp_Dis();
            }
        }
 
        #endregion
  
        #region Management

        /// <summary>
        /// Does nothing without a current group. Otherwise it drops the group's draw order to 0,
        /// below the staged group, waits for its hide and detaches its root; the reference stays
        /// set until DisposeOldGroupContainer.
        /// </summary>
        public virtual async Task RemoveCurrentGroupContainerAsync()
        {
            if (CurrentGroupContainer == null)
            {
                return;
            }

            CurrentGroupContainer.Root.DrawOrder = 0;

            await CurrentGroupContainer.HideContentAsync();

            _groupHolder.RemoveChild(CurrentGroupContainer.Root);
        }

        /// <summary>
        /// Adds the group on top with draw order 1 and picks its badge event from the current
        /// group's year index: no current group sends 'static', a lower new index 'down' and a
        /// higher one 'up'. For example, current 3 and new 1 sends 'down'. An equal index only logs
        /// a warning.
        /// </summary>
        public virtual void AddNewGroupContainer(IGroupContainer newGroupContainer)
        {
            _groupHolder.AddChild(newGroupContainer.Root);
            newGroupContainer.Root.DrawOrder = 1;

            if (CurrentGroupContainer == null)
            {
                newGroupContainer.BadgeState_Static();
            }
            else if (newGroupContainer.YearIndex < CurrentGroupContainer.YearIndex)
            {
                newGroupContainer.BadgeState_Down();
            }
            else if (newGroupContainer.YearIndex > CurrentGroupContainer.YearIndex)
            {
                newGroupContainer.BadgeState_Up();
            }
            else
            {
                Log.Warn($"Previous index of Year is equal to newly selected and has value {newGroupContainer.YearIndex}");
            }

            NewGroupContainer = newGroupContainer;
        }

        /// <summary>
        /// Disposes the current group, if any, and promotes the staged one; without a staged group
        /// the current becomes null.
        /// </summary>
        public void DisposeOldGroupContainer()
        {
            CurrentGroupContainer?.Dispose();
            CurrentGroupContainer = NewGroupContainer;
            NewGroupContainer = null;
        }

        #endregion

        /// <summary>
        /// Ignored while navigation is paused; otherwise hides the tooltip if it is showing and
        /// steps the table up.
        /// </summary>
        public void YearSwipeUp()
        {
            if (_changeYearButtons.IsPaused)
            {
                return;
            }

            HideSwipeTooltip();

            _yearTable.ClickUp();
        }

        public void YearSwipeDown()
        {
            if (_changeYearButtons.IsPaused)
            {
                return;
            }

            HideSwipeTooltip();

            _yearTable.ClickDown();
        }

        private void HideSwipeTooltip()
        {
            if (_yearSwipeTooltip != null && _yearSwipeTooltip.IsTooltipShown)
            {
                _yearSwipeTooltip.SwipeTooltip_Hide();
            }
        }

        #region Overrides of DisposableBase

        /// <summary>
        /// Releases the tooltip, table, binding and behaviors, then every year view and both the
        /// current and staged groups.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _yearSwipeTooltip?.Dispose();
                _yearTable?.Dispose();
                _yearBinding?.Dispose();
                _navigationBehavior?.Dispose();
                _selectedYearWatcher?.Dispose();
                _changeYearButtons?.Dispose();
                _years.ForEach(container => container.Dispose());

                CurrentGroupContainer?.Dispose();
                NewGroupContainer?.Dispose();
            }

            base.Dispose(disposing);
        }

        #endregion
    }
}
