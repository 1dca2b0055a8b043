/*
 * Gives scatter spins the same stop as machine 130's regular spin: the animators receive the Stop
 * state, then a sequential anticipated stop is built with the regular spin's config and sound
 * model.
 */
using System.Linq;
using Evtero.Actions.Interval;
using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines.Slot.Actions.Lines.Animations;
using ZALVETIA.Machines.Slot.Actions.Stop;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;

namespace ZALVETIA.Machines.Slot.Slot.Slot130.Animations
{
    /// <summary>A scatter spin whose reels stop with the landings of the given animators.</summary>
    internal class Slot130ScatterAnimationComponent : ScatterAnimationComponent
    {
        private readonly ILandingAnimator[] _landingAnimators;

        public Slot130ScatterAnimationComponent(ILandingAnimator[] landingAnimators)
        {
            _landingAnimators = landingAnimators;
        }

        protected override AbstractIntervalAction CreateSlotStopAction(SpinResponse response)
        {
            BaseLandingAnimator.ProcessResponse(GameStateMachine.Stop, _landingAnimators);
            // Starts with no delay; the anticipator is the environment's first activator, or the
            // default when it has none.
            return new SequentialAnticipatedSlotStopActionWithLandingAnimation(0, MachineEnvironment.ReelEngine,
                response.ViewReels, GetRegularSpinConfig(), MachineEnvironment.GameConfig.AnticipationConfig,
                GetRegularSoundModel(), MachineEnvironment.AnticipatorActivator.FirstOrDefault(), _landingAnimators);
        }
    }
}
