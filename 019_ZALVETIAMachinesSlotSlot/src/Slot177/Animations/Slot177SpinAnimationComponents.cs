using System.Linq;
using Evtero.Actions.Interval;
using ReelsEngine;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines.Slot.Actions.Lines.Animations;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.EnvironmentComponents;

namespace ZALVETIA.Machines.Slot.Slot.Slot177.Animations
{
    /// <summary>
    /// Machine 177's regular spins: its reels stop as its scatter's do (Slot177SlotStopAction, its landings told of the
    /// response before), and its win lines show with its own first line (Slot177RegularSpinLineAction).
    /// </summary>
    internal class Slot177RegularSpinAnimationComponent : RegularSpinAnimationComponent
    {
        private readonly ILandingAnimator[] _landingAnimators;

        public Slot177RegularSpinAnimationComponent(ILandingAnimator[] landingAnimators)
        {
            _landingAnimators = landingAnimators;
        }

        protected override AbstractIntervalAction CreateSlotStopAction(SpinResponse response, ISpinConfig spinConfig, IReelSoundModel soundModel)
        {
            BaseLandingAnimator.ProcessResponse(GameStateMachine.Stop, _landingAnimators);
            return CreateStopAction(MachineEnvironment, response, spinConfig, soundModel, _landingAnimators);
        }

        protected override AbstractIntervalAction CreateLineAnimation(SpinResponse response, IReelSoundModel soundModelFactory)
        {
            return new Slot177RegularSpinLineAction(MachineEnvironment.ReelEngine, response.ViewReels, response.WinLines,
                MachineEnvironment.LineModel, MachineEnvironment.LineRenderObject, GetRegularSpinConfig(), "repeated",
                _wildsIconsIndexes, _bonusIconsIndexes, _scatterIconsIndexes, soundModelFactory.GetWinSound());
        }

        /// <summary>The stop of machine 177's reels on the response.</summary>
        internal static AbstractIntervalAction CreateStopAction(MachineEnvironment environment, SpinResponse response,
            ISpinConfig spinConfig, IReelSoundModel soundModel, ILandingAnimator[] landingAnimators)
        {
            return new Slot177SlotStopAction(environment.ReelEngine, response.ViewReels, spinConfig,
                environment.GameConfig.AnticipationConfig, soundModel, environment.AnticipatorActivator.FirstOrDefault(), landingAnimators, 1);
        }
    }

    /// <summary>Machine 177's free spins: its reels stop as its regular spins' (on the free spins' config and sounds).</summary>
    internal class Slot177FreeSpinAnimationComponent : FreeSpinAnimationComponent
    {
        private readonly ILandingAnimator[] _landingAnimators;

        public Slot177FreeSpinAnimationComponent(ILandingAnimator[] landingAnimators)
        {
            _landingAnimators = landingAnimators;
        }

        protected override AbstractIntervalAction CreateSlotStopAction(SpinResponse response, ISpinConfig spinConfig, IReelSoundModel soundModel)
        {
            BaseLandingAnimator.ProcessResponse(GameStateMachine.Stop, _landingAnimators);
            return Slot177RegularSpinAnimationComponent.CreateStopAction(MachineEnvironment, response, spinConfig, soundModel, _landingAnimators);
        }
    }
}
