using System;
using System.Collections.Generic;
using System.Linq;
using ReelsEngine;
using ReelsEngine.BaseGame.GameStateMachine.States;
using ReelsEngine.EntityTools;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Components.LandingAnimator
{
    /// <summary>
    /// The landing of chosen icons on one reel engine: when a reel stops, each of those icons on it plays its
    /// landing state ("anim"), for a spin whose response lets landings play and unless the player stopped the
    /// reels (when the animator is told to skip them then).
    /// </summary>
    public class BaseLandingAnimator : ILandingAnimator, IDisposable
    {
        private readonly Func<List<List<int>>> _viewReelsGetter;
        private readonly bool _playLandingAfterStopPressed;
        private bool _isActive;
        private bool _isStopPressed;

        public BaseLandingAnimator(ReelEngine reelEngine, int engineIndex, int gameSubTypeId,
            Func<List<List<int>>> viewReelsGetter, bool playLandingAfterStopPressed, params int[] iconsIds)
        {
            ReelEngine = reelEngine;
            EngineIndex = engineIndex;
            GameSubTypeId = gameSubTypeId;
            _viewReelsGetter = viewReelsGetter;
            _playLandingAfterStopPressed = playLandingAfterStopPressed;
            IconsIds = new HashSet<int>(iconsIds ?? new int[0]);
            ReelEngine.ReelStoped += OnReelStopped;
        }

        protected ReelEngine ReelEngine { get; }

        protected int EngineIndex { get; }

        protected int GameSubTypeId { get; }

        /// <summary>The icons that play a landing.</summary>
        protected ISet<int> IconsIds { get; }

        protected int ReelCount => ReelEngine.InternalConfig.ReelCount;

        /// <summary>The spin's icons reel by reel, or null before a response.</summary>
        protected List<List<int>> ViewReels => _viewReelsGetter?.Invoke();

        /// <summary>How long a reel's stop waits for a landing on it.</summary>
        protected virtual int LandingDelay => 300;

        /// <summary>Hands the stop state's response to each animator.</summary>
        public static void ProcessResponse<T>(IResponseState<T> state, IEnumerable<ILandingAnimator> landingAnimators) where T : SpinResponse
        {
            ProcessResponse(state.CurrentResponse, state.PreviousResponse, landingAnimators);
        }

        /// <summary>Hands the generic game state machine's stop state's response to each animator.</summary>
        public static void ProcessResponse<T>(ZALVETIA.Machines.Core.BaseGame.GameStateMachine.States.IState<T> state,
            IEnumerable<ILandingAnimator> landingAnimators) where T : ZALVETIA.Machines.Core.ReelNetAPI.SpinResponse
        {
            ProcessResponse(state.CurrentResponse, state.PreviousResponse, landingAnimators);
        }

        public static void ProcessResponse<T>(T current, T previous, IEnumerable<ILandingAnimator> landingAnimators) where T : SpinResponse
        {
            foreach (var landingAnimator in landingAnimators)
            {
                landingAnimator.ProcessResponse(current, previous);
            }
        }

        public virtual void ProcessResponse(SpinResponse current, SpinResponse previous)
        {
            _isStopPressed = false;
            _isActive = current != null && IsLandingActive(current, previous, EngineIndex);
        }

        /// <summary>The player stopped the reels: the rest of this spin's landings play only if the animator was told to.</summary>
        public void StopPressed()
        {
            _isStopPressed = true;
        }

        public virtual int GetDelayForReel(int engineIndex, int reelIndex)
        {
            return engineIndex == EngineIndex && CanPlay() && IsLandingOnReel(reelIndex) ? LandingDelay : 0;
        }

        /// <summary>Whether this spin plays landings on the engine at all.</summary>
        protected virtual bool IsLandingActive(SpinResponse current, SpinResponse previous, int engineIndex)
        {
            return true;
        }

        /// <summary>Whether a landing plays on the reel: one of the icons lands on it.</summary>
        protected virtual bool IsLandingOnReel(int reelIndex)
        {
            return CountLandingIcons(reelIndex) > 0;
        }

        /// <summary>How many of the icons the spin's view holds on the reel.</summary>
        protected int CountLandingIcons(int reelIndex)
        {
            var viewReels = ViewReels;
            if (viewReels == null || reelIndex < 0 || reelIndex >= viewReels.Count || viewReels[reelIndex] == null)
            {
                return 0;
            }

            return viewReels[reelIndex].Count(IconsIds.Contains);
        }

        private bool CanPlay()
        {
            return _isActive && (!_isStopPressed || _playLandingAfterStopPressed);
        }

        private void OnReelStopped(int reelIndex)
        {
            if (!CanPlay() || !IsLandingOnReel(reelIndex))
            {
                return;
            }

            for (var line = 0; line < ReelEngine.InternalConfig.LineCount; line++)
            {
                var entity = ReelEngine.GetForceStopedEntity(reelIndex, line);
                if (entity != null && IconsIds.Contains(entity.Get<int>(ReelEngine.EntityComponents.DrawableIndex)))
                {
                    ReelEngine.StartAnimation(entity, LandingAnimationConstants.AnimName);
                }
            }
        }

        public virtual void Dispose()
        {
            ReelEngine.ReelStoped -= OnReelStopped;
        }
    }
}
