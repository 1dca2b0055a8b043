/*
 * Free-spins variant of the expandable-reel animation. Before it builds the stop action, it passes
 * the state machine's Stop state and its landing animators to the shared landing-animator response
 * processing. All other behaviour and every constructor setting are left to the base.
 */
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.Slot.Slot146.ExpandableReel;
using ZALVETIA.Machines.Slot.Components.ReelsEffects;
using Evtero.Actions.Interval;
using ReelsEngine;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Slot.Slot146
{
    internal class Slot146FreeSpinsAnimationComponent : ExpandableReelFreeSpinsAnimationComponent
    {
        /// <summary>
        /// Kept only so that each stop can hand the animators to
        /// BaseLandingAnimator.ProcessResponse.
        /// </summary>
        private readonly ILandingAnimator[] _landingAnimators;

        public Slot146FreeSpinsAnimationComponent(ILandingAnimator[] landingAnimators, IExpandableReelScaleBgComponent scale, IExpandableReelAnimation animation, IExpandableReelOperation operation, IReelsEffect shake, int simpleLineCount, int fakeIconId, int timeBeforeScale, int timeBetweenScale, int reelOffset) : base(scale, animation, operation, shake, simpleLineCount, fakeIconId, timeBeforeScale, timeBetweenScale, reelOffset)
        {
            _landingAnimators = landingAnimators;
        }

        protected override AbstractIntervalAction CreateSlotStopAction(SpinResponse response, ISpinConfig spinConfig, IReelSoundModel soundModel)
        {
            // Runs on every stop, before the base stop action is created, so that processing
            // happens ahead of the base's stop sequence.
            BaseLandingAnimator.ProcessResponse(GameStateMachine.Stop, _landingAnimators);
            return base.CreateSlotStopAction(response, spinConfig, soundModel);
        }
    }
}
