/*
 * Builds the free-spin slot stop as a Slot182SlotStopActionWithManyScatters, so free spins use the
 * same landing animators and multi-icon anticipation counting as the other Slot182 spin modes.
 */
using System.Linq;
using Evtero.Actions.Interval;
using ReelsEngine;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.Actions.Lines.Animations;
using ZALVETIA.Machines.Slot.Slot.Slot134.Animation;

namespace ZALVETIA.Machines.Slot.Slot.Slot182.Animations
{
    /// <summary>
    /// Free spins stop on the spin config and sound model passed in (the free spins' ones).
    /// </summary>
    internal class Slot182FreeSpinAnimationComponent : FreeSpinAnimationComponent
    {
        private readonly ILandingAnimator[] _landingAnimators;

        public Slot182FreeSpinAnimationComponent(ILandingAnimator[] landingAnimators)
        {
            _landingAnimators = landingAnimators;
        }

        protected override AbstractIntervalAction CreateSlotStopAction(SpinResponse response, ISpinConfig spinConfig, IReelSoundModel soundModel)
        {
            // The Stop state is handed to the landing animators before the action is created. The
            // trailing 1 caps win icons per reel, and a missing anticipator activator comes
            // through as null from FirstOrDefault.
            BaseLandingAnimator.ProcessResponse(GameStateMachine.Stop, _landingAnimators);
            return new Slot182SlotStopActionWithManyScatters(MachineEnvironment.ReelEngine, response.ViewReels, spinConfig, MachineEnvironment.GameConfig.AnticipationConfig, soundModel, MachineEnvironment.AnticipatorActivator.FirstOrDefault(), _landingAnimators, 1);
        }
    }
}
