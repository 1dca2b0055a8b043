using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Layout;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Screen;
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
        /// Hands the indicator the challenge it shows.
        /// </summary>
        public void Initialize(ChallengeInfo challengeInfo)
        {
            InitState(challengeInfo);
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

        protected abstract void StateActive();

        protected abstract void StateCompleted();

        protected abstract void StateNotAvailable();

        protected abstract void IndicatorPressedOnState();

        protected abstract void IndicatorPressedOffState();

        protected abstract Task ShowToasterAsync(CancellationToken token);
    }
}
