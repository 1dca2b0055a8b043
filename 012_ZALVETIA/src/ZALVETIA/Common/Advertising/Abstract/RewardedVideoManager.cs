using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Slots.Common;
using Slots.Common.Messaging;
using ZALVETIA.Common.Stages;

namespace ZALVETIA.Common.Advertising.Abstract
{
    /// <summary>
    /// Base of the platforms' rewarded video managers: it shows a placement's video through the platform's ad
    /// service and tells, from the service's listener, whether the player saw it to its close.
    /// </summary>
    public abstract class RewardedVideoManager : IDisposable
    {
        protected RewardedVideoManager(IIronSourceVideoListener videoListener, GameSession gameSession, IStageManager stageManager,
            ILantavexMessagingService messagingService)
        {
            VideoListener = videoListener;
        }

        protected IIronSourceVideoListener VideoListener { get; }

        protected abstract bool IsRewardedVideoAvailable { get; }

        protected abstract void ShowIronSourceRewardedVideo(string placementName);

        protected abstract bool IsRewardedVideoPlacementCapped(string placementName);

        protected abstract void SetAdditionalParams(Dictionary<string, string> additionalParams);

        /// <summary>
        /// Whether a video can be shown for the placement: the service has one and the placement is not capped.
        /// </summary>
        public bool CanShowRewardedVideo(string placementName)
        {
            return IsRewardedVideoAvailable && !IsRewardedVideoPlacementCapped(placementName);
        }

        /// <summary>
        /// Shows the placement's video with the parameters that go with its request; true once it opened and was
        /// closed, false where showing it failed.
        /// </summary>
        public Task<bool> ShowRewardedVideo(string placementName, Dictionary<string, string> additionalParams)
        {
            var result = new TaskCompletionSource<bool>();
            var opened = false;
            Action onOpened = () => opened = true;
            Action onClosed = null;
            Action<string> onFailed = null;
            void Finish(bool seen)
            {
                VideoListener.RewardedVideoAdOpened -= onOpened;
                VideoListener.RewardedVideoAdClosed -= onClosed;
                VideoListener.RewardedVideoAdShowFailed -= onFailed;
                result.TrySetResult(seen);
            }
            onClosed = () => Finish(opened);
            onFailed = _ => Finish(false);
            VideoListener.RewardedVideoAdOpened += onOpened;
            VideoListener.RewardedVideoAdClosed += onClosed;
            VideoListener.RewardedVideoAdShowFailed += onFailed;
            SetAdditionalParams(additionalParams ?? new Dictionary<string, string>());
            ShowIronSourceRewardedVideo(placementName);
            return result.Task;
        }

        public virtual void Dispose()
        {
        }
    }
}
