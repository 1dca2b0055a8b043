/*
 * Builds the stop action of a regular spin whose wins are framed. The given landing animators are
 * passed to BaseLandingAnimator.ProcessResponse with the stop state. A sequential anticipated stop
 * with landing animations is then made on engine index 0, using the spin's view reels, the regular
 * spin config and sound model, the game's anticipation config and the first anticipator activator.
 */
using System.Linq;
using Evtero.Actions.Interval;
using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines.Slot.Actions.NoWinLines.Animations;
using ZALVETIA.Machines.Slot.Actions.Stop;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;

namespace ZALVETIA.Machines.Slot.Slot.Slot151.Animations
{
    /// <summary>A regular spin (its wins framed, not lined) whose reels stop with the landings of the given animators.</summary>
    internal class Slot151RegularSpinAnimationComponent : NoWinLinesRegularSpinAnimationComponent
    {
        private readonly ILandingAnimator[] _landingAnimators;

        public Slot151RegularSpinAnimationComponent(ILandingAnimator[] landingAnimators)
        {
            _landingAnimators = landingAnimators;
        }

        protected override AbstractIntervalAction CreateSlotStopAction(SpinResponse response)
        {
            // The animators are handed the stop state every time a stop action is built, before
            // the action that uses them is made.
            BaseLandingAnimator.ProcessResponse(GameStateMachine.Stop, _landingAnimators);
            // FirstOrDefault yields null when the environment holds no anticipator activator.
            return new SequentialAnticipatedSlotStopActionWithLandingAnimation(0, MachineEnvironment.ReelEngine,
                response.ViewReels, GetRegularSpinConfig(), MachineEnvironment.GameConfig.AnticipationConfig,
                GetRegularSoundModel(), MachineEnvironment.AnticipatorActivator.FirstOrDefault(), _landingAnimators);
        }
    }
}
