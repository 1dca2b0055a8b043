/*
 * Builds the free-spin reel stop for a multi-engine machine as one parallel anticipation action
 * across all engines. Each engine index gets a SlotStopAction wired to that engine's reels,
 * sub-view reels, free-spin config, anticipation config and anticipator, plus the shared sound
 * model.
 */
using ZALVETIA.Machines.Slot.Config;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.MultiEngine.Actions.Lines;
using ZALVETIA.Machines.Slot.Actions.Stop;
using Evtero.Actions.Interval;
using ReelsEngine;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Slot.Slot164.Animations
{
    internal class Slot164FreeSpinAnimationComponent : MultiEngineFreeSpinAnimationComponent
    {
        protected override AbstractIntervalAction CreateSlotStopAction(SpinResponse response,
            ISpinConfig spinConfig, IReelSoundModel soundModel)
            => MultiEngineUtils.CreateActicipationAllEnginesParallelAction(_reelEngines, _gameConfigs,
                i => new SlotStopAction(_reelEngines[i], _responseHolder.SubViewReels[i], _gameConfigs[i].FreeSpinConfig,
                    _gameConfigs[i].AnticipationConfig, soundModel, MachineEnvironment.AnticipatorActivator[i]));
    }
}
