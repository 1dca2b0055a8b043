/*
 * Builds the reel stop for the scatter animation with landing animation. The stop response is
 * handed to the landing animators first, and then a stop action is made that carries the same
 * animators.
 */
using System.Linq;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ReelsEngine.BaseGame.ReelNetAPI;
using Evtero.Actions.Interval;
using ZALVETIA.Machines.Slot.Actions.Lines.Animations;

namespace ZALVETIA.Machines.Slot.Slot.Slot177.Animations
{
    internal class Slot177ScatterAnimationComponent : ScatterAnimationComponent
    {
        private readonly ILandingAnimator[] _landingAnimators;

        public Slot177ScatterAnimationComponent(ILandingAnimator[] landingAnimators)
        {
            _landingAnimators = landingAnimators;
        }

        protected override AbstractIntervalAction CreateSlotStopAction(SpinResponse response)
        {
            BaseLandingAnimator.ProcessResponse(GameStateMachine.Stop, _landingAnimators);

            // Uses the first anticipator activator, or null when there is none, and passes 1 as
            // the maxWinIconsOnReel argument.
            return new Slot177SlotStopAction(MachineEnvironment.ReelEngine,
                response.ViewReels,
                GetRegularSpinConfig(),
                MachineEnvironment.GameConfig.AnticipationConfig,
                GetRegularSoundModel(),
                MachineEnvironment.AnticipatorActivator.FirstOrDefault(),
                _landingAnimators,
                1);
        }
    }
}
