/*
 * Replaces the bonus slot-stop animation with a Slot182SlotStopActionWithManyScatters. It is built
 * from the regular spin config and sound model, the first anticipator activator and the landing
 * animators passed to the constructor.
 */
using System.Linq;
using Evtero.Actions.Interval;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.Actions.Lines.Animations;
using ZALVETIA.Machines.Slot.Slot.Slot134.Animation;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Slot.Slot182.Animations
{
    internal class Slot182BonusAnimationComponent : BonusAnimationComponent
    {
        private readonly ILandingAnimator[] _landingAnimators;

        public Slot182BonusAnimationComponent(ILandingAnimator[] landingAnimators)
        {
            _landingAnimators = landingAnimators;
        }

        protected override AbstractIntervalAction CreateSlotStopAction(SpinResponse response)
        {
            // The landing animators are given the Stop state before the stop action that uses them
            // is built. The final argument allows at most one win icon per reel. FirstOrDefault
            // passes null when no activator is registered.
            BaseLandingAnimator.ProcessResponse(GameStateMachine.Stop, _landingAnimators);
            return new Slot182SlotStopActionWithManyScatters(MachineEnvironment.ReelEngine, response.ViewReels, GetRegularSpinConfig(), MachineEnvironment.GameConfig.AnticipationConfig, GetRegularSoundModel(), MachineEnvironment.AnticipatorActivator.FirstOrDefault(), _landingAnimators, 1);
        }
    }
}
