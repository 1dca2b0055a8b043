using System.Linq;
using Evtero.Actions.Interval;
using ReelsEngine;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines.Slot.Actions.Lines.Animations;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.EnvironmentComponents;

namespace ZALVETIA.Machines.Slot.Slot.Slot144
{
    /// <summary>
    /// Machine 144's regular spins: its reels stop one after another with the landings of its scatters, bonus icons and
    /// wilds (each reel waiting out its landings), a reel counting one of the anticipated icons it holds. Its scatter,
    /// free spins' and bonus spins' stops are the same.
    /// </summary>
    internal class Slot144RegularSpinAnimationComponent : RegularSpinAnimationComponent
    {
        private readonly ILandingAnimator[] _landingAnimators;

        public Slot144RegularSpinAnimationComponent(ILandingAnimator[] landingAnimators)
        {
            _landingAnimators = landingAnimators;
        }

        protected override AbstractIntervalAction CreateSlotStopAction(SpinResponse response, ISpinConfig spinConfig, IReelSoundModel soundModel)
        {
            BaseLandingAnimator.ProcessResponse(GameStateMachine.Stop, _landingAnimators);
            return CreateStopAction(MachineEnvironment, response, spinConfig, soundModel, _landingAnimators);
        }

        /// <summary>The stop of machine 144's reels on the response (its landings told of the response before).</summary>
        internal static AbstractIntervalAction CreateStopAction(MachineEnvironment environment, SpinResponse response,
            ISpinConfig spinConfig, IReelSoundModel soundModel, ILandingAnimator[] landingAnimators)
        {
            return new Slot144SlotStopActionWithLanding(environment.ReelEngine, response.ViewReels, spinConfig,
                environment.GameConfig.AnticipationConfig, soundModel, environment.AnticipatorActivator.FirstOrDefault(), landingAnimators, 1);
        }
    }

    /// <summary>Machine 144's scatter spins: its reels stop as its regular spins', then the scatter win shows.</summary>
    internal class Slot144ScatterAnimationComponent : ScatterAnimationComponent
    {
        private readonly ILandingAnimator[] _landingAnimators;

        public Slot144ScatterAnimationComponent(ILandingAnimator[] landingAnimators)
        {
            _landingAnimators = landingAnimators;
        }

        protected override AbstractIntervalAction CreateSlotStopAction(SpinResponse response, ISpinConfig spinConfig, IReelSoundModel soundModel)
        {
            BaseLandingAnimator.ProcessResponse(GameStateMachine.Stop, _landingAnimators);
            return Slot144RegularSpinAnimationComponent.CreateStopAction(MachineEnvironment, response, spinConfig, soundModel, _landingAnimators);
        }
    }

    /// <summary>Machine 144's free spins: its reels stop as its regular spins' (on the free spins' config and sounds).</summary>
    internal class Slot144FreeSpinAnimationComponent : FreeSpinAnimationComponent
    {
        private readonly ILandingAnimator[] _landingAnimators;

        public Slot144FreeSpinAnimationComponent(ILandingAnimator[] landingAnimators)
        {
            _landingAnimators = landingAnimators;
        }

        protected override AbstractIntervalAction CreateSlotStopAction(SpinResponse response, ISpinConfig spinConfig, IReelSoundModel soundModel)
        {
            BaseLandingAnimator.ProcessResponse(GameStateMachine.Stop, _landingAnimators);
            return Slot144RegularSpinAnimationComponent.CreateStopAction(MachineEnvironment, response, spinConfig, soundModel, _landingAnimators);
        }
    }

    /// <summary>Machine 144's bonus spins: its reels stop as its regular spins', then the bonus starts.</summary>
    internal class Slot144BonusAnimationComponent : BonusAnimationComponent
    {
        private readonly ILandingAnimator[] _landingAnimators;

        public Slot144BonusAnimationComponent(ILandingAnimator[] landingAnimators)
        {
            _landingAnimators = landingAnimators;
        }

        protected override AbstractIntervalAction CreateSlotStopAction(SpinResponse response, ISpinConfig spinConfig, IReelSoundModel soundModel)
        {
            BaseLandingAnimator.ProcessResponse(GameStateMachine.Stop, _landingAnimators);
            return Slot144RegularSpinAnimationComponent.CreateStopAction(MachineEnvironment, response, spinConfig, soundModel, _landingAnimators);
        }
    }
}
