/*
 * Starts a Slot411 regular spin exactly as Slot377's start provider does; the class declares only
 * a constructor and overrides nothing.
 */
using ZALVETIA.Machines.Core.ReelsSceneObjects;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators;
using ZALVETIA.Machines.Shared.Slot.FastSpin;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Shared.Slot.ReelEngineInfra;
using ZALVETIA.Machines.Slot.Common.Infra;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Slot.Slot355.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot377.ActionProviders;
using ZALVETIA.Machines.Slot.Slot.Slot417.Configs;
using IReelSoundModel = ZALVETIA.Machines.Core.Sounds.IReelSoundModel;

namespace ZALVETIA.Machines.Slot.Slot.Slot411.ActionProviders
{
    /// <summary>
    /// Slot411's regular spin's start, as its module registers it in 377's place (with the regular spins' reel sound):
    /// 377's, no file giving 411's more.
    /// </summary>
    public class Slot411StartRegularSpinActionProvider : Slot377StartRegularSpinActionProvider
    {
        /// <summary>
        /// Passes all nine services to the base in their order and keeps none, so it must track the
        /// base constructor's parameters. Its params come as Slot355's config and its main config
        /// as Slot417's, so spin-start settings for this machine are read from those types.
        /// </summary>
        public Slot411StartRegularSpinActionProvider(IMultiReelEngine multiReelEngine, IMultiGameConfig gameConfig, IReelSoundModel soundModel,
            IMultiEngineReelsLinesObject linesObject, ISlot355ParamsConfig paramsConfig, ISlotStateProvider slotStateProvider,
            ISlotFastSpinConditionProvider fastSpinConditionProvider, Slot417MainConfig mainConfig, IReelEngineHelper reelEngineHelper)
            : base(multiReelEngine, gameConfig, soundModel, linesObject, paramsConfig, slotStateProvider, fastSpinConditionProvider, mainConfig,
                reelEngineHelper)
        {
        }
    }
}
