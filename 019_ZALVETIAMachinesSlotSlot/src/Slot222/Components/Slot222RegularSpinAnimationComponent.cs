using System.Collections.Generic;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.MultiEngine.Actions.Lines;
using ZALVETIA.Machines.Slot.Slot.Slot222.Animations;
using Evtero.Actions.Interval;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Slot.Slot222.Components
{
    /// <summary>
    /// The regular spin's stop (as 213's, each engine's regular spins' config): the landing animators take the response, then every engine stops in series with 222's anticipation
    /// (up to its most icons for a win).
    /// </summary>
    internal class Slot222RegularSpinAnimationComponent : MultiEngineRegularSpinAnimationComponent
    {
        private readonly ILandingAnimator[] _landingAnimators;
        private readonly IList<int> _anticipationMaxIconForWin;

        public Slot222RegularSpinAnimationComponent(ILandingAnimator[] landingAnimators, IList<int> anticipationMaxIconForWin)
        {
            _landingAnimators = landingAnimators;
            _anticipationMaxIconForWin = anticipationMaxIconForWin;
        }

        protected override AbstractIntervalAction CreateSlotStopAction(SpinResponse response)
        {
            BaseLandingAnimator.ProcessResponse(GameStateMachine.Stop, _landingAnimators);
            return MultiEngineUtils.CreateAnticipationAllEnginesSeriesAction(_reelEngines, _gameConfigs,
                i => new Slot222SequentialAnticipatedSlotStopActionWithLandingAnimation(
                    i,
                    _reelEngines[i],
                    _responseHolder.SubViewReels[i],
                    _gameConfigs[i].RegularSpinConfig,
                    _gameConfigs[i].AnticipationConfig,
                    GetRegularSoundModel(),
                    MachineEnvironment.AnticipatorActivator[i],
                    _landingAnimators,
                    true,
                    _anticipationMaxIconForWin));
        }
    }
}
