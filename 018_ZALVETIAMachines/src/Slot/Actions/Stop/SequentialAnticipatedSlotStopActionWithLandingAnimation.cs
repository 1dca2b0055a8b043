/*
 * Adjusts each reel's stop from the sequential anticipated stop. CollectParams turns the base's
 * anticipation back into a plain stop wherever DoesReelNeedToBeAnticipated refuses it.
 * CreateReelStopAction wraps the base stop in a series that can open with the start anticipation
 * sound and close with the reel's landing delay. The start-sound flag is set once and never
 * cleared.
 */
using System.Collections.Generic;
using System.Linq;
using Evtero.Actions;
using Evtero.Actions.Interval;
using ReelsEngine;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.V2ToV3Migration;
using ZALVETIA.Machines.Slot.Actions.Sounds;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;

namespace ZALVETIA.Machines.Slot.Actions.Stop
{
    /// <summary>
    /// The sequential stop of one engine of a slot (engineIndex) whose icons play a landing: after a reel's stop the
    /// next waits as long as the landing animators ask for that reel (the longest of them). Reels anticipate only when
    /// the machine uses anticipation here (DoesReelNeedToBeAnticipated); the first anticipating reel plays the start
    /// anticipation sound, when one is given.
    /// </summary>
    public class SequentialAnticipatedSlotStopActionWithLandingAnimation : SequentialAnticipatedSlotStopAction
    {
        /// <summary>
        /// A null list becomes an empty array, so the delay query in CreateReelStopAction can run
        /// without a null check.
        /// </summary>
        private readonly IList<ILandingAnimator> _landingAnimators;
        private readonly bool _isUseAnticipation;
        private readonly ISoundPlayerWrapper _startAnticipationSound;
        /// <summary>
        /// Set when the first reel with ShowAnticipator builds its stop, so the start sound joins
        /// only that reel's series.
        /// </summary>
        private bool _startAnticipationSoundAdded;

        public SequentialAnticipatedSlotStopActionWithLandingAnimation(int engineIndex, ReelEngine engine, List<List<int>> viewReels,
            ISpinConfig spinConfig, IAnticipationConfig anticipationConfig, IReelSoundModel sounds, IReelAnimationActivator anticipatorActivator,
            IList<ILandingAnimator> landingAnimators, bool isUseAnticipation = true, ISoundPlayerWrapper startAnticipationSound = null)
            : base(engine, viewReels, spinConfig, anticipationConfig, sounds, anticipatorActivator)
        {
            EngineIndex = engineIndex;
            _landingAnimators = landingAnimators ?? new ILandingAnimator[0];
            _isUseAnticipation = isUseAnticipation;
            _startAnticipationSound = startAnticipationSound;
        }

        protected int EngineIndex { get; }

        protected virtual bool DoesReelNeedToBeAnticipated(int reel)
        {
            return _isUseAnticipation;
        }

        protected override ReelStopParams CollectParams(int reel)
        {
            var parameters = base.CollectParams(reel);
            // Only a reel the base chose to anticipate is changed: anticipation and acceleration
            // are switched off, and the anticipation delay falls back to the normal stop delay.
            // Reels the base did not anticipate keep its parameters.
            if (parameters.ShowAnticipator && !DoesReelNeedToBeAnticipated(reel))
            {
                parameters.ShowAnticipator = false;
                parameters.AddAccelerationFromNextReel = false;
                parameters.Delay = SpinConfig.SpinStopDelay;
            }
            return parameters;
        }

        protected override AbstractIntervalAction CreateReelStopAction(int reel, ReelStopParams parameters)
        {
            var actions = new List<AbstractIntervalAction>();
            if (parameters.ShowAnticipator && _startAnticipationSound != null && !_startAnticipationSoundAdded)
            {
                _startAnticipationSoundAdded = true;
                actions.Add(new PlaySoundAction(_startAnticipationSound));
            }
            actions.Add(base.CreateReelStopAction(reel, parameters));
            // This is the largest delay any animator asks for this engine's reel;
            // DefaultIfEmpty(0) lets Max return 0 with no animators instead of throwing. Animators
            // answering 0 and 300 give 300, appended after the stop.
            var landingDelay = _landingAnimators.Select(animator => animator.GetDelayForReel(EngineIndex, reel)).DefaultIfEmpty(0).Max();
            if (landingDelay > 0)
                actions.Add(new DelayAction(landingDelay));
            // With neither a start sound nor a landing delay, the base stop is returned on its
            // own.
            return actions.Count == 1 ? actions[0] : new SeriesAction(actions);
        }
    }
}
