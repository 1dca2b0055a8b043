using System;
using System.Threading;
using System.Threading.Tasks;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common;
using ZALVETIA.Common.UI.UserInterface.BenefitIcons.Factory;
using ZALVETIA.Common.UI.UserInterface.CollectiblesCommon;
using ZALVETIA.Common.UserInterface.Challenges;

namespace ZALVETIA.Common.UI.UserInterface.Challenges
{
    /// <summary>
    /// The challenge center's tab of a challenge that runs now: its type's look, the missions
    /// completed of those to complete on the progress bar and as text, the time left and the
    /// reward's badge.
    /// </summary>
    public abstract class ChallengeCenterActiveItemBase : ChallengeCenterItemBase
    {
        private readonly CancellationTokenSource _tokenSourceLoadImage = new CancellationTokenSource();

        protected ChallengeCenterActiveItemBase(AbstractNode rootNode, IEventAggregator eventAggregator,
            IBenefitIconsUiControlFactory benefitIconsUiControlFactory, IAlbumSpecialItemBadgeFactory specialItemsBadgeFactory)
            : base(rootNode, eventAggregator, benefitIconsUiControlFactory, specialItemsBadgeFactory)
        {
        }

        public abstract ContainerNode Badge { get; }

        public abstract ProgressBarNode ChallengeProgress { get; }

        public abstract ContainerNode Placeholder { get; }

        public abstract BitmapTextNode ProgressIndicator { get; }

        public abstract BitmapTextNode Timer { get; }

        public abstract void PromoIndicatorActivate();

        protected abstract void SetChallengeTypeState();

        protected override async Task ShowChallengeAsync()
        {
            SetChallengeTypeState();
            await InitializeChallengeInfoAsync();
        }

        /// <summary>
        /// The progress of the missions (3 of 5 completed fills the bar to 3 of 5 and reads "3/5")
        /// and the time left.
        /// </summary>
        protected virtual Task InitializeChallengeInfoAsync()
        {
            ChallengeProgress.Numeric.Min = 0;
            ChallengeProgress.Numeric.Max = ChallengeInfo.MissionsToComplete;
            ChallengeProgress.Numeric.Value = Math.Min(ChallengeInfo.CompletedMissions, ChallengeInfo.MissionsToComplete);
            ProgressIndicator.TextRenderer.Text = ChallengesHelper.GetProgressText(ChallengeInfo.CompletedMissions, ChallengeInfo.MissionsToComplete);
            if (ChallengeInfo.DateRemaining.HasValue)
            {
                Timer.TextRenderer.Text = ChallengesHelper.GetTimeText(ChallengeInfo.DateRemaining.Value, ":");
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// The reward's badge image into the badge holder, where the challenge names one.
        /// </summary>
        protected void SetBadgeImage()
        {
            string url = ChallengeInfo.Reward.BadgeUrlMedium;
            if (string.IsNullOrEmpty(url) || ChallengesImageManager == null)
            {
                return;
            }
            ChallengesImageManager.GetLoadImageHelper()?.LoadImageAsync(Badge, ChallengesImageManager.GetFullImagePath(url),
                token: _tokenSourceLoadImage.Token);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _tokenSourceLoadImage.Cancel();
            }
            base.Dispose(disposing);
        }
    }
}
