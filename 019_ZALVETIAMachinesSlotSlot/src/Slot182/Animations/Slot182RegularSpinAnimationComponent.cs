/*
 * Regular spins stop with the Slot182 multi-icon anticipation stop action. Their line animation is
 * wrapped so that a StopAnticipationAction, built from the same reel engine, first activator and
 * anticipation config, comes before the inherited line animation.
 */
using System.Linq;
using Evtero.Actions.Interval;
using ReelsEngine;
using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines.Slot.Actions.Stop;
using ZALVETIA.Machines.Slot.Actions.Lines.Animations;
using ZALVETIA.Machines.Slot.Slot.Slot134.Animation;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;

namespace ZALVETIA.Machines.Slot.Slot.Slot182.Animations
{
    internal class Slot182RegularSpinAnimationComponent : RegularSpinAnimationComponent
    {
        private readonly ILandingAnimator[] _landingAnimators;

        public Slot182RegularSpinAnimationComponent(ILandingAnimator[] landingAnimators)
        {
            _landingAnimators = landingAnimators;
        }

        protected override AbstractIntervalAction CreateSlotStopAction(SpinResponse response)
        {
            // The landing animators are bound to the Stop state first, and the stop action is then
            // built with the regular spin config and sound model, with at most one win icon per
            // reel.
            BaseLandingAnimator.ProcessResponse(GameStateMachine.Stop, _landingAnimators);
            return new Slot182SlotStopActionWithManyScatters(MachineEnvironment.ReelEngine, response.ViewReels, GetRegularSpinConfig(), MachineEnvironment.GameConfig.AnticipationConfig, GetRegularSoundModel(), MachineEnvironment.AnticipatorActivator.FirstOrDefault(),_landingAnimators, 1);
        }

        protected override AbstractIntervalAction CreateLineAnimation(SpinResponse response, IReelSoundModel soundModelFactory)
        {
            // The anticipation stop is created here rather than inside the base animation, so
            // every line animation of a regular spin is preceded by it.
            var anticipationStopAction = new StopAnticipationAction(MachineEnvironment.ReelEngine,
                MachineEnvironment.AnticipatorActivator.FirstOrDefault(),
                MachineEnvironment.GameConfig.AnticipationConfig);
            var lineAnimation = base.CreateLineAnimation(response, soundModelFactory);
            // SequenceInterval receives the anticipation stop first and the base line animation
            // second.
            return new SequenceInterval(anticipationStopAction, lineAnimation);
        }
    }
}
