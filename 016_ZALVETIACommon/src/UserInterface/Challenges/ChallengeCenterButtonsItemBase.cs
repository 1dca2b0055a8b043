/*
 * Builds the row of challenge tab buttons and manages their states: coming soon, locked, default
 * and active. It also manages a tooltip that explains what unlocks a locked tab. InitializeData
 * must run first: it wires clicks on the buttons a subclass has put into Buttons, stores the lock
 * list and creates a full-size touch catcher. A click on a locked tab shows its tooltip and adds
 * the touch catcher above this control, and any later touch or click hides the tooltip again. A
 * click on an unlocked tab resets the other tabs, marks the clicked one active and raises
 * TabButtonClicked. Subclasses supply the visuals through the empty virtual state and tooltip
 * hooks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ZALVETIA.Common.Model.Challenges;
using ZALVETIA.Common.Model.Challenges.Event;
using ZALVETIA.Common.UserInterface.UserCenter;
using Evtero;
using Evtero.Events;
using Evtero.Ext;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common;
using Slots.Common.API.Model.Challenges;
using Slots.Common.FeatureChecker;
using Slots.Common.Screen;
using Slots.Common.Utils;
using Evtero.Ext.Utils;

namespace ZALVETIA.Common.UserInterface.Challenges
{
    /// <summary>
    /// The Buttons*State and tooltip hooks do nothing here, so the visible change for each state
    /// comes only from subclass overrides.
    /// </summary>
    public abstract class ChallengeCenterButtonsItemBase : UiControl, IChallengeCenterButtonsItem, ISubMenuContainer
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly IFeaturesChecker _featuresChecker;

        private List<ChallengeLockButtonInfo> _lockButtonInfo;

        private WidgetNode _touchHook;

        /// <summary>
        /// Holds the type whose lock tooltip is showing, or null when none is shown. Show and hide
        /// use it to avoid showing the same tooltip twice and to close the previous one.
        /// </summary>
        private ChallengeType? _prevToolType;

        /// <summary>
        /// Holds the last tab set active; a click on that same tab is ignored.
        /// </summary>
        private ChallengeType? _currentActiveButton;

        public abstract ContainerNode TutorialButtonPlaceholder { get; }

        public abstract ContainerNode CloseButtonPlaceholder { get; }

        public AbstractNode CenterButton => this;

        public event Action<ChallengeType> TabButtonClicked;

        /// <summary>
        /// Each Value string is appended after the medal count in the lock tooltip text.
        /// </summary>
        private enum ChallengeToolTipTextEndingType
        {
            [Value("#")] St,
            [Value("$")] Nd,
            [Value("%")] Rd,
            [Value("&")] Th
        }

        /// <summary>
        /// Only these three types can be coming soon; any other type, such as Big, has no feature
        /// flag and is never coming soon.
        /// </summary>
        private readonly Dictionary<ChallengeType, FeatureType> _challengeTypeToFeature =
            new Dictionary<ChallengeType, FeatureType>
            {
                {ChallengeType.MegaBig, FeatureType.ChallengeCenterMegaBigButton},
                {ChallengeType.Powerball, FeatureType.ChallengeCenterPowerballButton},
                {ChallengeType.MegaQuest, FeatureType.ChallengeCenterQuestButton}
            };

        public Dictionary<ChallengeType, ButtonNode> Buttons { get; } = new Dictionary<ChallengeType, ButtonNode>();

        protected Dictionary<ChallengeType, BitmapTextNode> ToolTipTextFields { get; } =
            new Dictionary<ChallengeType, BitmapTextNode>();

        protected Dictionary<ChallengeType, ControlNode> ToolTips { get; } = new Dictionary<ChallengeType, ControlNode>();

        protected ChallengeCenterButtonsItemBase(AbstractNode rootNode, IEventAggregator eventAggregator,
            IFeaturesChecker featuresChecker) : base(rootNode)
        {
            _eventAggregator = eventAggregator;
            _featuresChecker = featuresChecker;
        }

        /// <summary>
        /// InitializeInternal runs before the lock list is stored, so it only wires clicks and
        /// disables buttons and must not check locks.
        /// </summary>
        public void InitializeData(List<ChallengeLockButtonInfo> lockButtonInfo)
        {
            InitializeInternal();
            _lockButtonInfo = lockButtonInfo;
            // The hook covers the control's bounding size and is drawn one step above it, so a
            // touch anywhere over the buttons reaches it first while a tooltip is up.
            _touchHook = new WidgetNode(Root.Game, 0)
            {
                TouchableArea = new Rectangle(_sceneObject.BoundingRect.Size()),
                Disabled = false,
                DrawOrder = _sceneObject.DrawOrder + 1
            };
            _touchHook.TouchEvent += (o, e) => e.FilterEvent<TouchEvent>(() =>
            {
                HideLockToolTip();
            });
        }

        protected virtual void InitializeInternal()
        {
            // Buttons must already be filled (by a subclass) before InitializeData; buttons added
            // later get no click handler.
            foreach (var button in Buttons)
            {
                button.Value.Clicked += () => ButtonClicked(button.Key);
                ButtonsDisabledState(button.Key);
                // Every button starts disabled; UpdateButtonState later enables those shown as
                // default or locked.
                button.Value.Disabled = true;
            }
        }

        protected void AddTouchHook()
        {
            // The hook is added to Root's parent, so Root must already have a ContainerNode parent
            // when a tooltip is first shown.
            if (_touchHook.Parent == null)
            {
                ((ContainerNode)Root.Parent).AddChild(_touchHook);
            }
        }

        protected void RemoveTouchHook()
        {
            if (_touchHook != null && _touchHook.Parent != null)
            {
                ((ContainerNode)Root.Parent).RemoveChild(_touchHook);
            }
        }

        /// <summary>
        /// A locked tab returns early after showing its tooltip, so the active tab and
        /// TabButtonClicked stay unchanged.
        /// </summary>
        private void ButtonClicked(ChallengeType type)
        {
            HideLockToolTip();
            if (_currentActiveButton != null && _currentActiveButton == type)
            {
                return;
            }
            _eventAggregator.SendMessageAsync<ChallengeMoreInfoTooltipCloseEvent>();
            if (IsLocked(type))
            {
                ShowLockToolTip(type,
                    _lockButtonInfo.FirstOrDefault(
                            i => i.Type == type)
                        .MedalCount);
                return;
            }

            foreach (var button in Buttons)
            {
                // Disabled (coming soon) and locked buttons keep their own look; only the enabled,
                // unlocked ones are reset before the new active one is set.
                if (!button.Value.Disabled && !IsLocked(button.Key))
                {
                    SetDefaultState(button.Key);
                }
            }
            SetActiveState(type);
            TabButtonClicked?.Invoke(type);
        }


        /// <summary>
        /// True only when the type maps to a feature and that feature is enabled.
        /// </summary>
        public bool IsComingSoonButton(ChallengeType type)
        {
            return _challengeTypeToFeature.TryGetValue(type, out var value) && _featuresChecker.IsEnabled(value);
        }

        /// <summary>
        /// Base state goes in priority order: coming soon (only for a completed item), then locked,
        /// then default. The active look is then added for the active tab unless it is coming soon,
        /// so a locked active tab also gets the active look.
        /// </summary>
        public void UpdateButtonState(ChallengeType type, ChallengeType activeTabType, bool isCompletedItem)
        {
            var isComingSoonButton = IsComingSoonButton(type);
            if (isCompletedItem && isComingSoonButton)
            {
                SetComingSoonState(type);
            }
            else if (IsLocked(type))
            {
                SetLockState(type);
            }
            else
            {
                SetDefaultState(type);
            }

            if (type == activeTabType && !isComingSoonButton)
            {
                SetActiveState(type);
            }
        }

        /// <summary>
        /// A type counts as locked when the lock list holds an entry whose Type matches.
        /// </summary>
        private bool IsLocked(ChallengeType type)
        {
            return _lockButtonInfo.Contains(_lockButtonInfo.FirstOrDefault(i => i.Type == type));
        }

        private void SetComingSoonState(ChallengeType type)
        {
            ButtonsComingSoonState(type);
            Buttons[type].Disabled = true;
        }

        private void SetDefaultState(ChallengeType type)
        {
            ButtonsUpState(type);
            Buttons[type].Disabled = false;
        }

        private void SetActiveState(ChallengeType type)
        {
            _currentActiveButton = type;
            ButtonsActiveState(type);
        }

        private void SetLockState(ChallengeType type)
        {
            ButtonsUpLockState(type);
            // Locked buttons stay enabled so their clicks still reach ButtonClicked and can show
            // the lock tooltip.
            Buttons[type].Disabled = false;
        }

        /// <summary>
        /// async void, so callers do not wait; the state is cleared and the hook removed only after
        /// the subclass hide animation finishes.
        /// </summary>
        private async void HideLockToolTip()
        {
            if (_prevToolType != null)
            {
                await HideToolTipStateAsync(_prevToolType.Value);
            }
            _prevToolType = null;
            RemoveTouchHook();
        }

        /// <summary>
        /// _prevToolType is set only after the show animation completes.
        /// </summary>
        private async void ShowLockToolTip(ChallengeType type, int medalCount)
        {
            if (_prevToolType != null && _prevToolType == type)
            {
                return;
            }
            if (_prevToolType != null)
            {
                await HideToolTipStateAsync(_prevToolType.Value);
            }
            AddTouchHook();
            SetToolTipMessage(type, medalCount);
            await ShowToolTipStateAsync(type);

            _prevToolType = type;
        }

        /// <summary>
        /// Medal counts 1, 2 and 3 get their own ending and every other value, including 0, 11 and
        /// 12, gets Th; for a count of 2 the text becomes "2" followed by the Nd value string.
        /// </summary>
        private void SetToolTipMessage(ChallengeType type, int medalCount)
        {
            string endingStr = string.Empty;
            switch (medalCount)
            {
                case 1:
                    endingStr = $"{medalCount}{ChallengeToolTipTextEndingType.St.String()}";
                    break;
                case 2:
                    endingStr = $"{medalCount}{ChallengeToolTipTextEndingType.Nd.String()}";
                    break;
                case 3:
                    endingStr = $"{medalCount}{ChallengeToolTipTextEndingType.Rd.String()}";
                    break;
                default:
                    endingStr = $"{medalCount}{ChallengeToolTipTextEndingType.Th.String()}";
                    break;
            }

            // The count and ending fill the {0} placeholder of the field's current text.
            ToolTipTextFields[type].TextRenderer.Text = string.Format(ToolTipTextFields[type].TextRenderer.Text,
                endingStr);
        }

        public virtual void Show() { }

        public virtual void Hide() { }

        protected virtual void ButtonsComingSoonState(ChallengeType type) { }

        protected virtual void ButtonsUpState(ChallengeType type) { }

        protected virtual void ButtonsActiveState(ChallengeType type) { }

        protected virtual void ButtonsUpLockState(ChallengeType type) { }

        protected virtual void ButtonsDisabledState(ChallengeType type) { }

        protected virtual Task HideToolTipStateAsync(ChallengeType type) => Task.CompletedTask;

        protected virtual Task ShowToolTipStateAsync(ChallengeType type) => Task.CompletedTask;

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                RemoveTouchHook();
                // _touchHook is null when InitializeData never ran, which the null checks here and
                // in RemoveTouchHook allow for.
                _touchHook?.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
