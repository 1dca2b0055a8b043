/*
 * Regular-spin variant of the expandable-reel animation. On each stop, it first passes the state
 * machine's Stop state and its landing animators to the shared landing-animator processing, then
 * returns the base stop action unchanged. Construction forwards every other setting to the base.
 */
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.Slot.Slot146.ExpandableReel;
using ZALVETIA.Machines.Slot.Components.ReelsEffects;
using Evtero.Actions.Interval;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Slot.Slot146
{
    internal class Slot146RegularSpinAnimationComponent : ExpandableReelRegularSpinAnimationComponent
    {
        /// <summary>
        /// Stored only for the per-stop call to BaseLandingAnimator.ProcessResponse.
        /// </summary>
        private readonly ILandingAnimator[] _landingAnimators;

        public Slot146RegularSpinAnimationComponent(ILandingAnimator[] landingAnimators, IExpandableReelScaleBgComponent scale, IExpandableReelAnimation animation, IExpandableReelOperation operation, IReelsEffect shake, int simpleLineCount, int fakeIconId, int timeBeforeScale, int timeBetweenScale, int reelOffset) : base(scale, animation, operation, shake, simpleLineCount, fakeIconId, timeBeforeScale, timeBetweenScale, reelOffset)
        {
            _landingAnimators = landingAnimators;
        }

        protected override AbstractIntervalAction CreateSlotStopAction(SpinResponse response)
        {
            // Done before the base builds its action, so landing processing precedes the base stop
            // sequence on every regular spin.
            BaseLandingAnimator.ProcessResponse(GameStateMachine.Stop, _landingAnimators);
            return base.CreateSlotStopAction(response);
        }
    }
}
