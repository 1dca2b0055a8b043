using ZALVETIA.Machines.Slot.Actions.Stop;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.MultiEngine.Actions.Lines;
using Evtero.Actions.Interval;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Slot.Slot129.NonAnticipator
{
    /// <summary>
    /// A bonus spin of every engine whose reels stop without anticipation: the engines stop one after another, each
    /// reel waiting for its icons' landing (the animators the stop shares with the regular and free spins' components).
    /// </summary>
    internal class NonAnticipatorBonusAnimationComponent : MultiEngineBonusAnimationComponent
    {
        private readonly ILandingAnimator[] _landingAnimators;

        public NonAnticipatorBonusAnimationComponent(ILandingAnimator[] landingAnimators)
        {
            _landingAnimators = landingAnimators;
        }

        protected override AbstractIntervalAction CreateSlotStopAction(SpinResponse response)
        {
            BaseLandingAnimator.ProcessResponse(GameStateMachine.Stop, _landingAnimators);
            return _reelEngines.CreateAnticipationAllEnginesSeriesAction(_gameConfigs, i => new SequentialAnticipatedSlotStopActionWithLandingAnimation(i,
                _reelEngines[i],
                _responseHolder.SubViewReels[i],
                _slotState.GetSpinConfig(_gameConfigs[i]),
                _gameConfigs[i].AnticipationConfig,
                GetRegularSoundModel(),
                MachineEnvironment.AnticipatorActivator[i],
                _landingAnimators,
                false));
        }
    }
}
