/*
 * Builds the bonus-win and reel-stop animations for a multi-engine slot, with one sub-action per
 * reel engine. The bonus animation runs a BonusLineAction on every engine in parallel. The stop
 * action first passes the Stop state to the landing animators, then builds an anticipation-aware
 * series of stop actions that share those same animators. Subclasses can supply an anticipator
 * sound by overriding GetAnticipatorSound.
 */
using System.Linq;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.MultiEngine.Actions.Lines;
using ZALVETIA.Machines.Slot.ReelEngineExtentions;
using ZALVETIA.Machines.Slot.Actions.Lines;
using ZALVETIA.Machines.Slot.Actions.Stop;
using Evtero.Actions.Interval;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Slot.Slot142.Animations
{
    internal class Slot142BonusAnimationComponent : MultiEngineBonusAnimationComponent
    {
        /// <summary>
        /// Shared with every per-engine stop action built in CreateSlotStopAction.
        /// </summary>
        protected readonly ILandingAnimator[] _landingAnimators;

        public Slot142BonusAnimationComponent(ILandingAnimator[] landingAnimators)
        {
            _landingAnimators = landingAnimators;
        }

        protected override AbstractIntervalAction CreateBonusAnimation(SpinResponse r)
        {
            // Index i picks the matching entry from each per-engine collection, so each must hold
            // an entry for every engine. Bonus icon descriptors are reduced to their icon indices.
            return _reelEngines.CreateAllEnginesParallelAction(i=> new BonusLineAction(_reelEngines[i],
                _responseHolder.SubViewReels[i],
                _responseHolder.SubWinLines[i],
                _slotParams.MultiLineModels[i],
                _linesRenderObjects[i],
                _slotState.GetSpinConfig(_gameConfigs[i]),
                "repeated",
                GetRegularSoundModel().GetWinSound(),
                _slotParams.Params[i].BonusIcons.Select(icon=>icon.IconIndex).ToList()));
        }

        protected override AbstractIntervalAction CreateSlotStopAction(SpinResponse r)
        {
            // Runs before the stop actions are built, which receive the same animator array.
            BaseLandingAnimator.ProcessResponse(GameStateMachine.Stop,_landingAnimators);
            return _reelEngines.CreateAnticipationAllEnginesSeriesAction(_gameConfigs, i=> new SequentialAnticipatedSlotStopActionWithLandingAnimation(i,
                _reelEngines[i],
                _responseHolder.SubViewReels[i],
                _slotState.GetSpinConfig(_gameConfigs[i]),
                _gameConfigs[i].AnticipationConfig,
                GetRegularSoundModel(),
                ((GameEnvironment) MachineEnvironment).AnticipatorActivator[i],
                _landingAnimators,
                true,
                GetAnticipatorSound()));
        }

        /// <summary>
        /// Returns null in this class, so the stop actions get no anticipator sound unless a
        /// subclass overrides this.
        /// </summary>
        protected virtual ISoundPlayerWrapper GetAnticipatorSound()
        {
            return null;
        }
    }
}
