using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Layout;
using Evtero.Scene.V3.Widgets;
using Slots.Common;
using Slots.Common.API.Model.Challenges;
using Slots.Common.CoinsFormating;
using Slots.Common.Images;
using Slots.Common.Screen;
using ZALVETIA.Common.UserInterface.Challenges;
using ZALVETIA.Common.Model.Challenges;

namespace ZALVETIA.Common.UI.UserInterface.Challenges
{
    /// <summary>
    /// What every challenge indicator does alike: it keeps the challenge it shows, puts the
    /// challenge in its active, completed or not-available state and fills its progress bar
    /// with the share of the current mission done. The screens name the nodes and play the
    /// state machines.
    /// </summary>
    public abstract class ChallengeIndicatorScreenBase : UiControl, IChallengesIndicatorScreen
    {
        protected ChallengeInfo _challengeInfo;
        protected IChallengesImageManager _imageManager;
        protected IndicatorMode _indicatorMode;
        protected IEventAggregator _eventAggregator;
        private Func<CancellationToken, Task<LayoutElementUiControl>> _specialItemBadgeFunc;
        private LoadImageHelper _loadImageHelper;
        private readonly CancellationTokenSource _disposeTokenSource = new CancellationTokenSource();

        protected ChallengeIndicatorScreenBase(ContainerNode node) : base(node)
        {
        }

        public abstract WidgetNode Indicator { get; }

        protected abstract ProgressBarNode ProgressBar { get; }

        protected abstract BitmapTextNode TextMissionCompete { get; }

        protected abstract ContainerNode IconHolder { get; }

        protected abstract BitmapTextNode Coins { get; }

        protected abstract ControlNode IndicatorStates { get; }

        protected abstract ButtonNode IndicatorShowButton { get; }

        protected virtual bool ToastersAvailable => true;

        protected virtual ProgressBarNode ProgressBadgeChangeAnim => null;

        protected virtual LinearLayoutGroupNode SpecialItemsHolder => null;

        protected virtual Action SpecialItemSingleState => null;

        protected virtual Action SpecialItemMultiState => null;

        protected virtual Dictionary<int, Action> SpecialItemRarityStates => null;

        public ChallengeInfo ChallengeInfo => _challengeInfo;

        /// <summary>
        /// Formats the coins of a mission's reward on the toaster.
        /// </summary>
        public virtual IChallengesCoinsFormatStrategyFactory CoinsFormatStrategyFactory { get; } = new ChallengesCoinsFormatStrategyFactory();

        /// <summary>
        /// The group whose missions' progress this indicator shows.
        /// </summary>
        public virtual ChallengesGroup ChallengesGroup => ChallengesGroup.Regular;

        /// <summary>
        /// Hands the indicator the challenge it shows; one of another type plays the switch.
        /// </summary>
        public void Initialize(ChallengeInfo challengeInfo)
        {
            if (_challengeInfo != null && _challengeInfo.Type != challengeInfo.Type)
            {
                SwitchState(challengeInfo.Type);
            }
            _challengeInfo = challengeInfo;
            InitState(challengeInfo);
        }

        /// <summary>
        /// Hands the indicator the challenge it shows with what it loads mission icons through,
        /// sends its requests to and takes the special item's badge from.
        /// </summary>
        public void Initialize(IChallengesImageManager imageManager, ChallengeInfo challengeInfo, IndicatorMode indicatorMode,
            IEventAggregator eventAggregator, Func<CancellationToken, Task<LayoutElementUiControl>> specialItemBadgeFunc)
        {
            _imageManager = imageManager;
            _indicatorMode = indicatorMode;
            _eventAggregator = eventAggregator;
            _specialItemBadgeFunc = specialItemBadgeFunc;
            Initialize(challengeInfo);
        }

        /// <summary>
        /// Shows the toaster of a mission that made progress.
        /// </summary>
        public virtual Task ShowMissionCompletedToasterAsync(ChallengeInfo challengeInfo, ChallengeMission challengeMission,
            int completedMissions, CancellationToken token)
        {
            InitToasterInfo(challengeMission);
            return ShowToasterInternalAsync(token);
        }

        /// <summary>
        /// A mission of this indicator's group made progress: the mission keeps it and the bar
        /// shows it.
        /// </summary>
        public virtual void UpdateIndicatorProgress(UpdateIndicatorProgressEvent message)
        {
            ChallengeMission mission = message.ChallengesGroup == ChallengesGroup
                ? _challengeInfo?.Mission.FirstOrDefault(m => m.RuleId == message.RuleId)
                : null;
            if (mission != null)
            {
                mission.UpdateProgress(message.ProgressValue);
                UpdateIndicatorProgress(mission);
            }
        }

        public virtual void ShowAsync(CancellationToken token)
        {
            if (_challengeInfo != null)
            {
                InitState(_challengeInfo);
            }
        }

        public abstract Task HideAsync(CancellationToken token);

        public abstract bool ShowTooltip();

        public Task SwipeIndicatorAsync(bool hide, CancellationToken token) => SwipeIndicatorInternalAsync(hide, token);

        protected abstract Task SwipeIndicatorInternalAsync(bool hide, CancellationToken token);

        /// <summary>
        /// A finished challenge shows completed, one without missions not available, any other
        /// active with the progress of its first unfinished mission.
        /// </summary>
        protected virtual void InitState(ChallengeInfo challengeInfo)
        {
            _challengeInfo = challengeInfo;
            if (challengeInfo.IsCompleted)
            {
                StateCompleted();
                UpdateProgress(1f);
                return;
            }
            ChallengeMission mission = challengeInfo.Mission.FirstOrDefault(m => !m.IsCompleted);
            if (mission == null)
            {
                StateNotAvailable();
                return;
            }
            StateActive();
            UpdateIndicatorProgress(mission);
        }

        protected virtual void UpdateIndicatorProgress(ChallengeMission missionInfo)
        {
            UpdateProgress(missionInfo.Value > 0 ? (float)(missionInfo.Progress / missionInfo.Value) : 0f);
        }

        /// <summary>
        /// Sets the bar to the share done, from 0 to 1.
        /// </summary>
        protected void UpdateProgress(float progress)
        {
            if (ProgressBar != null)
            {
                ProgressBar.Numeric.Value = Math.Clamp(progress, 0f, 1f) * ProgressBar.Numeric.Max;
            }
        }

        protected virtual void StateActive()
        {
        }

        protected virtual void StateCompleted()
        {
        }

        protected virtual void StateNotAvailable()
        {
        }

        /// <summary>
        /// The indicator turns to a challenge of another type.
        /// </summary>
        protected virtual void SwitchState(ChallengeType challengeType)
        {
        }

        /// <summary>
        /// Writes the mission into the toaster's texts.
        /// </summary>
        protected virtual void SetToasterData(ChallengeMission missionInfo)
        {
            if (TextMissionCompete != null)
            {
                TextMissionCompete.TextRenderer.Text = missionInfo.Name;
            }
        }

        /// <summary>
        /// Fills the toaster with the mission: its reward's coins, its icon, then its own texts.
        /// </summary>
        protected void InitToasterInfo(ChallengeMission missionInfo)
        {
            if (Coins != null)
            {
                Coins.TextRenderer.Text = ChallengesHelper.GetRewardText(CoinsFormatStrategyFactory, missionInfo.Coins,
                    missionInfo.LegacyPoint, true);
            }
            if (IconHolder != null && _imageManager != null && !string.IsNullOrEmpty(missionInfo.ImageUrl))
            {
                _loadImageHelper ??= _imageManager.GetLoadImageHelper();
                _ = _loadImageHelper.LoadImageAsync(IconHolder, _imageManager.GetFullImagePath(missionInfo.ImageUrl), false,
                    _disposeTokenSource.Token);
            }
            SetToasterData(missionInfo);
        }

        /// <summary>
        /// Plays the toaster where toasters show; the indicator's button is off meanwhile.
        /// </summary>
        protected async Task ShowToasterInternalAsync(CancellationToken token)
        {
            if (!ToastersAvailable)
            {
                return;
            }
            IndicatorPressedOffState();
            await ShowToasterAsync(token);
        }

        /// <summary>
        /// Shows the chest that finishing the challenge gives, where it gives one.
        /// </summary>
        protected void DisplayChestIndication(ChallengeInfo challengeInfo)
        {
            if (challengeInfo.Reward?.ChestInfo != null)
            {
                SetChestIndicatorBadge(challengeInfo);
            }
        }

        /// <summary>
        /// The chest's stars by its rareness, one item or several by its count, and the special
        /// item's badge laid into the holder once.
        /// </summary>
        protected void SetChestIndicatorBadge(ChallengeInfo challengeInfo)
        {
            var chest = challengeInfo.Reward.ChestInfo;
            if (SpecialItemRarityStates != null && SpecialItemRarityStates.TryGetValue(chest.Rareness, out Action rarityState))
            {
                rarityState();
            }
            (chest.Count > 1 ? SpecialItemMultiState : SpecialItemSingleState)?.Invoke();
            if (SpecialItemsHolder != null && _specialItemBadgeFunc != null && SpecialItemsHolder.Children.Count == 0)
            {
                _ = AddSpecialItemBadgeAsync();
            }
        }

        private async Task AddSpecialItemBadgeAsync()
        {
            var badge = await _specialItemBadgeFunc(_disposeTokenSource.Token);
            if (badge != null && !_disposeTokenSource.IsCancellationRequested)
            {
                SpecialItemsHolder.AddChild(badge);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _disposeTokenSource.Cancel();
                _loadImageHelper?.Dispose();
            }
            base.Dispose(disposing);
        }

        protected abstract void IndicatorPressedOnState();

        protected abstract void IndicatorPressedOffState();

        protected abstract Task ShowToasterAsync(CancellationToken token);
    }
}
