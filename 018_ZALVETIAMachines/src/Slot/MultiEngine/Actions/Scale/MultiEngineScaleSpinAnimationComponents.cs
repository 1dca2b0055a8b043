using Evtero.Actions.Interval;
using Evtero.Components;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.V2ToV3Migration;
using ReelsEngine;
using ZALVETIA.Machines.Slot.Actions.Scale;
using ZALVETIA.Machines.Slot.MultiEngine.Actions.Lines;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.MultiEngine.Actions.Scale
{
    /// <summary>
    /// A regular spin of a multi-engine slot whose wins scale instead of drawing lines: each engine that plays scales
    /// its own animated icons' holder (its resource convention's name, formatted with its index), all at once.
    /// </summary>
    public class MultiEngineScaleRegularSpinAnimationComponent : MultiEngineRegularSpinAnimationComponent
    {
        protected override AbstractIntervalAction CreateLineAnimation(SpinResponse response, IReelSoundModel soundModelFactory)
        {
            if (_reelEngines == null)
                return base.CreateLineAnimation(response, soundModelFactory);
            return _reelEngines.CreateAllEnginesParallelAction(i => new AutoSpinScaleAction(_reelEngines[i],
                _responseHolder.SubWinLines[i], _responseHolder.SubViewReels[i], _slotState.GetSpinConfig(_gameConfigs[i]),
                soundModelFactory.GetWinSound(), MultiEngineScaleHolders.Find(MachineEnvironment.SlotScene, _slotParams, i)));
        }

        protected override AbstractIntervalAction CreateAutoSpinsLineAnimation(SpinResponse response, IReelSoundModel soundModelFactory)
        {
            if (_reelEngines == null)
                return base.CreateAutoSpinsLineAnimation(response, soundModelFactory);
            return _reelEngines.CreateAllEnginesParallelAction(i => new AutoSpinScaleAction(_reelEngines[i],
                _responseHolder.SubWinLines[i], _responseHolder.SubViewReels[i], _gameConfigs[i].FreeSpinConfig,
                soundModelFactory.GetWinSound(), MultiEngineScaleHolders.Find(MachineEnvironment.SlotScene, _slotParams, i)));
        }
    }

    /// <summary>Free spins of a multi-engine slot whose wins scale each engine's animated icons' holder instead of drawing lines.</summary>
    public class MultiEngineScaleFreeSpinAnimationComponent : MultiEngineFreeSpinAnimationComponent
    {
        protected override AbstractIntervalAction BuildFreeSpinLineAction(SpinResponse response, ISpinConfig spinConfig)
        {
            if (_reelEngines == null)
                return base.BuildFreeSpinLineAction(response, spinConfig);
            return _reelEngines.CreateAllEnginesParallelAction(i => new AutoSpinScaleAction(_reelEngines[i],
                _responseHolder.SubWinLines[i], _responseHolder.SubViewReels[i], spinConfig,
                MachineEnvironment.FreeSpinSoundModel.GetWinSound(), MultiEngineScaleHolders.Find(MachineEnvironment.SlotScene, _slotParams, i)));
        }
    }

    internal static class MultiEngineScaleHolders
    {
        /// <summary>An engine's animated icons' holder in the slot scene, or none.</summary>
        public static GameComponent Find(GameComponent scene, MultiEngineSlotParams slotParams, int engineIndex)
        {
            return scene?.BfSearch<GameComponent>(string.Format(slotParams.Params[engineIndex].ResourceConvention.AnimIconHolderName, engineIndex));
        }
    }
}
