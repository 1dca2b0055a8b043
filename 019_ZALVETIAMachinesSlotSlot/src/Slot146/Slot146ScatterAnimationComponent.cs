/*
 * Scatter variant of the expandable-reel animation. It follows the same pattern as the regular and
 * free-spins variants: the landing animators are processed against the Stop state, and then the
 * base stop action is returned as it is.
 */
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.Slot.Slot146.ExpandableReel;
using ZALVETIA.Machines.Slot.Components.ReelsEffects;
using Evtero.Actions.Interval;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Slot.Slot146
{
	internal class Slot146ScatterAnimationComponent : ExpandableReelScatterAnimationComponent
    {
        /// <summary>
        /// Used only when a stop action is created.
        /// </summary>
        private readonly ILandingAnimator[] _landingAnimators;

        public Slot146ScatterAnimationComponent(ILandingAnimator[] landingAnimators, IExpandableReelScaleBgComponent scale, IExpandableReelAnimation animation, IExpandableReelOperation operation, IReelsEffect shake, int simpleLineCount, int fakeIconId, int timeBeforeScale, int timeBetweenScale, int reelOffset) : base(scale, animation, operation, shake, simpleLineCount, fakeIconId, timeBeforeScale, timeBetweenScale, reelOffset)
        {
            _landingAnimators = landingAnimators;
        }

        protected override AbstractIntervalAction CreateSlotStopAction(SpinResponse r)
        {
            // Runs before the base action is created, on every scatter-mode stop.
            BaseLandingAnimator.ProcessResponse(GameStateMachine.Stop, _landingAnimators);
            return base.CreateSlotStopAction(r);
        }
    }
}
