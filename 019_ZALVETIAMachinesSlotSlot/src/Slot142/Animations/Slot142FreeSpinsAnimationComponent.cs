/*
 * Builds the free-spin animations for a multi-engine slot: line wins, scatter wins and the reel
 * stop, each as one parallel or series action over all reel engines. Line wins use the free-spin
 * sound model's win sound. Scatter wins use the regular sound model's win and start-spin sounds,
 * plus the icon indices of each engine's scatter icons. The stop action passes the Stop state to
 * the landing animators before building anticipated stop actions that use them. It then plays the
 * caller's sound model with no anticipator sound.
 */
using System.Linq;
using Evtero.Actions.Interval;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.MultiEngine.Actions.Lines;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.ReelEngineExtentions;
using ZALVETIA.Machines.Slot.Actions.Lines;
using ZALVETIA.Machines.Slot.Actions.Stop;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Slot.Slot142.Animations
{
    internal class Slot142FreeSpinsAnimationComponent : MultiEngineFreeSpinAnimationComponent
    {
        /// <summary>
        /// Same array is handed to every engine's stop action, so all engines share these
        /// animators.
        /// </summary>
        protected readonly ILandingAnimator[] _landingAnimators;

        public Slot142FreeSpinsAnimationComponent(ILandingAnimator[] landingAnimators)
        {
            _landingAnimators = landingAnimators;
        }

        protected override AbstractIntervalAction BuildFreeSpinLineAction(SpinResponse response, ISpinConfig spinConfig)
        {
            // Each engine's FreeSpinLineAction takes that engine's own free-spin config, not the
            // spinConfig argument.
            return _reelEngines.CreateAllEnginesParallelAction(i=> new FreeSpinLineAction(
                _reelEngines[i],
                _responseHolder.SubWinLines[i],
                _slotParams.MultiLineModels[i],
                _linesRenderObjects[i],
                _gameConfigs[i].FreeSpinConfig,
                ((GameEnvironment) MachineEnvironment).FreeSpinSoundModel.GetWinSound()));
        }

        protected override AbstractIntervalAction CreateScatterAnimation(SpinResponse response)
        {
            // Unlike the line action, this one also receives the engine's view reels to locate
            // scatter icons.
            return _reelEngines.CreateAllEnginesParallelAction(i=> new ScatterLineAction(
                _reelEngines[i],
                _responseHolder.SubViewReels[i],
                _responseHolder.SubWinLines[i],
                _slotParams.MultiLineModels[i],
                _linesRenderObjects[i],
                _gameConfigs[i].FreeSpinConfig,
                "repeated",
                GetRegularSoundModel().GetWinSound(),
                GetRegularSoundModel().GetStartSpinSound(),
                _slotParams.Params[i].ScatterIcons.Select(icon=>icon.IconIndex)));
        }

        protected override AbstractIntervalAction CreateSlotStopAction(SpinResponse response, ISpinConfig spinConfig, IReelSoundModel soundModel)
        {
            // Must happen before the stop actions are created, since they receive these animators.
            BaseLandingAnimator.ProcessResponse(GameStateMachine.Stop,_landingAnimators);
            // The free-spin config of each engine is passed as the spin config, and the final null
            // means no anticipator sound.
            return _reelEngines.CreateAnticipationAllEnginesSeriesAction(_gameConfigs, i=> new SequentialAnticipatedSlotStopActionWithLandingAnimation(i,
                _reelEngines[i],
                _responseHolder.SubViewReels[i],
                _gameConfigs[i].FreeSpinConfig,
                _gameConfigs[i].AnticipationConfig,
                soundModel,
                ((GameEnvironment) MachineEnvironment).AnticipatorActivator[i],
                _landingAnimators,
                true,
                null));
        }
    }
}
