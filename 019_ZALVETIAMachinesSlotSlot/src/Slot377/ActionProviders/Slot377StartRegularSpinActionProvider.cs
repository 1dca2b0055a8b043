using ZALVETIA.Machines.Core.ReelsSceneObjects;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators;
using ZALVETIA.Machines.Shared.Slot.FastSpin;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Shared.Slot.ReelEngineInfra;
using ZALVETIA.Machines.Slot.Common.Infra;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Slot.Slot355.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot417.ActionProviders;
using ZALVETIA.Machines.Slot.Slot.Slot417.Configs;
using IReelSoundModel = ZALVETIA.Machines.Core.Sounds.IReelSoundModel;

namespace ZALVETIA.Machines.Slot.Slot.Slot377.ActionProviders
{
    /// <summary>
    /// Slot377's regular spin's start (411's module gives its own as it): each cell's engine started with the reels'
    /// sound, as 417's start does it (377's module being 417's; no file gives 377's more).
    /// </summary>
    public class Slot377StartRegularSpinActionProvider : Slot417StartRegularSpinActionProvider
    {
        public Slot377StartRegularSpinActionProvider(IMultiReelEngine multiReelEngine, IMultiGameConfig gameConfig, IReelSoundModel soundModel,
            IMultiEngineReelsLinesObject linesObject, ISlot355ParamsConfig paramsConfig, ISlotStateProvider slotStateProvider,
            ISlotFastSpinConditionProvider fastSpinConditionProvider, Slot417MainConfig mainConfig, IReelEngineHelper reelEngineHelper)
            : base(multiReelEngine, gameConfig, soundModel, linesObject, paramsConfig, slotStateProvider, fastSpinConditionProvider, mainConfig,
                reelEngineHelper)
        {
        }
    }
}
