/*
 * Handles win-line presentation for the re-spin stage, reporting WinLineActionType.Respins. It
 * keeps every dependency of the regular provider but replaces the whole decision in GetAction. The
 * only outcome it can build is the respin-trigger animation, and it builds it only while the
 * respins-start condition holds. Otherwise it returns an empty series.
 */
using Evtero.Actions;
using Evtero.Actions.Interval;
using ReelsEngine.BaseGame.Config;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Core.ReelsSceneObjects;
using ZALVETIA.Machines.Core.Sounds;
using ZALVETIA.Machines.Shared.Slot.AwardZone.Controller;
using ZALVETIA.Machines.Shared.Slot.AwardZone.Providers;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators;
using ZALVETIA.Machines.Shared.Slot.FastSpin;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Actions.Lines;
using ZALVETIA.Machines.Slot.Common.Infra;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.Slot.Slot355;
using ZALVETIA.Machines.Slot.Slot.Slot355.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot417.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot417.Model;
using ZALVETIA.Machines.Slot.Slot.Slot417.Providers.Shared;
using ZALVETIA.Machines.Slot.SlotCommon;
using IReelSoundModel = ZALVETIA.Machines.Core.Sounds.IReelSoundModel;

namespace ZALVETIA.Machines.Slot.Slot.Slot417.ActionProviders
{
    public class Slot417RespinWinLineActionProvider : Slot417RegularWinLineActionProvider
    {
        /// <summary>
        /// This override sets ActionType to Respins.
        /// </summary>
        public override WinLineActionType ActionType => WinLineActionType.Respins;

        public Slot417RespinWinLineActionProvider(
            Slot355ReelEngineHelper reelEngineHelper,
            IResponseProvider<SpinResponse> spinResponseProvider, 
            IReelSoundModel soundModel, 
            IMultiReelEngine reelEngines,
            ILineModelProvider lineModelProvider, 
            IReelsLinesObject reelsLinesObject, 
            IGameConfig gameConfig, 
            ISlotStateProvider slotState, 
            IGraphicsSlotParams slotParams,
            ISlot355ParamsConfig paramsConfig, 
            Slot417PersonalJackpotWinLinesActionProvider personalJackpotWinLinesActionProvider, 
            IResponseProvider<Slot417MaasSpinModel> maasSpinResponseProvider, 
            ISpinStopFooter footer,
            ISlotFastSpinConditionProvider fastSpinConditionProvider,
            IConditionProvider conditionProvider,
            Slot417MainConfig mainConfig, 
            IAwardZoneController awardZoneController, 
            AwardZoneDataProvider awardZoneDataProvider) 
            : base(reelEngineHelper, spinResponseProvider, soundModel, reelEngines, lineModelProvider, reelsLinesObject, gameConfig, slotState,
                slotParams, paramsConfig, personalJackpotWinLinesActionProvider, maasSpinResponseProvider, footer, fastSpinConditionProvider, conditionProvider,
                mainConfig, awardZoneController, awardZoneDataProvider)
        {
 
        }

        /// <summary>
        /// Replaces the base GetAction entirely, so HasWinline is never checked here. The trigger
        /// animation plays whenever respins start, even with no paying line, and no footer step or
        /// jackpot popup is added.
        /// </summary>
        public override AbstractIntervalAction GetAction()
        {
            if (!IsRespinsStart.IsSatisfied())
            {
                // Both branches return a SeriesAction. This one wraps a zero-length interval.
                return new SeriesAction(new EmptyIntervalAction(0));
            }
            // Uses the inherited trigger builder that passes an empty icon list, the award-zone
            // controller, the data provider and the joker icon from the main config.
            return new SeriesAction(CreateRespinTriggerAnimation(_spinResponseProvider.Current, _soundModel));
        }
    }
}
