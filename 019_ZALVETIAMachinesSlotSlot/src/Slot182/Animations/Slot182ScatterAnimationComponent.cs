/*
 * Replaces the scatter slot-stop animation with a Slot182SlotStopActionWithManyScatters, built
 * from the regular spin config and sound model, the first anticipator activator and the landing
 * animators passed in.
 */
using System.Linq;
using ZALVETIA.Machines.Slot.Actions.Lines.Animations;
using ZALVETIA.Machines.Slot.Slot.Slot134.Animation;
using ReelsEngine.BaseGame.ReelNetAPI;
using Evtero.Actions.Interval;
using ReelsEngine;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;

namespace ZALVETIA.Machines.Slot.Slot.Slot182.Animations
{
    internal class Slot182ScatterAnimationComponent : ScatterAnimationComponent
    {
        private readonly ILandingAnimator[] _landingAnimators;

        public Slot182ScatterAnimationComponent(ILandingAnimator[] landingAnimators)
        {
            _landingAnimators = landingAnimators;
        }

        protected override AbstractIntervalAction CreateSlotStopAction(SpinResponse response)
        {
            // The animators are handed the Stop state before the stop action that will drive them
            // is created; the trailing 1 is the maximum number of win icons per reel.
            BaseLandingAnimator.ProcessResponse(GameStateMachine.Stop, _landingAnimators);
            return new Slot182SlotStopActionWithManyScatters(MachineEnvironment.ReelEngine, response.ViewReels, GetRegularSpinConfig(), MachineEnvironment.GameConfig.AnticipationConfig, GetRegularSoundModel(), MachineEnvironment.AnticipatorActivator.FirstOrDefault(), _landingAnimators, 1);
        }
    }
}
