/*
 * Builds a timed action sequence for a spin's personal jackpot rewards. For each reward it shows a
 * popup and resets the matching panel entry, may then add the extra-win presentation, and finally
 * returns the footer to idle spin unless a scatter or respin flow is active. The constructor takes
 * three named conditions from the condition provider and builds a fourth from the current spin
 * response's win type. ShowAllJackpotPopupsFromWinlines only assembles the actions. Popups, resets
 * and the footer change happen when the returned action runs, and the stage cancellation token is
 * read while the actions are being built.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Core.Actions;
using ZALVETIA.Machines.Shared.Popups.ExtraWin.Controllers;
using ZALVETIA.Machines.Shared.Popups.Jackpot.Controllers;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.JackpotModule.Config.Data.Type;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.PersonalJackpotModule.Controller;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.PersonalJackpotModule.Model;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Footer;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Ext;
using Evtero.Ext.Actions;
using Slots.Common.StagesBase;

namespace ZALVETIA.Machines.Slot.Slot.Slot417.Providers.Shared
{
    public class Slot417PersonalJackpotWinLinesActionProvider
    {
        /// <summary>
        /// Delay that runs in parallel with each reward's popup and panel reset, so every reward
        /// step lasts at least this long.
        /// </summary>
        private const int PopupDuration = 3250;
        
        private readonly IResponseProvider<SpinResponse> _responseProvider;
        private readonly IJackpotPopupDataController _jackpotPopupDataController;
        private readonly IPersonalJackpotPanelController _personalJackpotPanelController;
        private readonly IJackpotTypeToIdMappingConfig _jackpotTypeToIdMappingConfig;
        private readonly IExtraWinController _extraWinController;
        private readonly IStageHolder _stageHolder;
        private readonly ISpinStopFooter _footer;
        private readonly ICondition _isNormalWin;
        private readonly ICondition _isRespin;
        private readonly ICondition _isRespinsStart;
        private readonly ICondition _isScatter;
        
        public Slot417PersonalJackpotWinLinesActionProvider(
            ISpinStopFooter footer,
            IJackpotPopupDataController jackpotPopupDataController,
            IStageHolder stageHolder,
            IConditionProvider conditionProvider,
            IPersonalJackpotPanelController personalJackpotPanelController,
            IJackpotTypeToIdMappingConfig jackpotTypeToIdMappingConfig,
            IExtraWinController extraWinController,
            IResponseProvider<SpinResponse> responseProvider)
        {
            _footer = footer;
            _jackpotPopupDataController = jackpotPopupDataController;
            _stageHolder = stageHolder;
            _isRespin = conditionProvider.GetCondition<ICondition>("IsReSpins");
            _isRespinsStart = conditionProvider.GetCondition<ICondition>("IsReSpinsStart");
            _isScatter = conditionProvider.GetCondition<ICondition>("IsScatter");
            _personalJackpotPanelController = personalJackpotPanelController;
            _jackpotTypeToIdMappingConfig = jackpotTypeToIdMappingConfig;
            _extraWinController = extraWinController;
            _responseProvider = responseProvider;
            // True only for NONE or Normal; any other win type adds the extra-win step. WinType is
            // re-read from the current response on every check.
            _isNormalWin = new FuncCondition(() => WinType == ExtraWinType.NONE || WinType == ExtraWinType.Normal);
        }

        /// <summary>The spin's win type, as its response writes it in text.</summary>
        private ExtraWinType WinType => _responseProvider.Current.WinType.ParseValuedEnum(ExtraWinType.NONE);
        
        public AbstractIntervalAction ShowAllJackpotPopupsFromWinlines(PersonalJackpotModel personalJackpot)
        {
            // A null model, null RewardData or an empty reward list returns an empty action, so no
            // popup, no extra win and no footer change happen.
            if (personalJackpot?.RewardData == null || !personalJackpot.RewardData.Any())
            {
                return new EmptyIntervalAction();
            }
            
            var seriesActions = new List<AbstractIntervalAction>();

            foreach (var reward in personalJackpot.RewardData)
            {
                // Reverse lookup from the reward's jackpot id to its type. If several types map to
                // the same id, the first in enumeration order wins. If none match, FirstOrDefault
                // yields a default pair and the key type's default value is passed to
                // ResetForJackpot.
                var resetJackpotType =
                    _jackpotTypeToIdMappingConfig.TypeToIdMapping.FirstOrDefault(x => x.Value == reward.JackpotId).Key;
                // One parallel group per reward, added to a series so rewards play one after
                // another. For example, two rewards give two groups in order, followed by the
                // optional extra-win step. The popup task is bound to the stage token captured
                // here.
                seriesActions.Add(new ParallelInterval(
                    new LazyTaskAction(ct => _jackpotPopupDataController.ShowJackpotPopupAsync(reward.JackpotId, reward.Amount, ct), _stageHolder.CurrentStage.StageCancellationToken),
                    new FuncIntervalAction(() => _personalJackpotPanelController.ResetForJackpot(resetJackpotType)),
                    new DelayAction(PopupDuration)));
            }

            // Checked while the action is built, so the win type at that moment decides whether
            // the extra-win step is included. The type handed to ProcessExtraWinAsync is read when
            // that step runs.
            if (!_isNormalWin.IsSatisfied())
            {
                seriesActions.Add(new LazyTaskAction(
                    ct => _extraWinController.ProcessExtraWinAsync(WinType, ct),
                    _stageHolder.CurrentStage.StageCancellationToken));
            }
            
            // The footer step is placed after the skippable series rather than inside it.
            return new SeriesAction(
                new SkippableSeriesAction(seriesActions),
                new FuncIntervalAction(EnableSpinAfterCollectJackpot, true));
        }
        
        private void EnableSpinAfterCollectJackpot()
        {
            if (CanEnableSpinAfterJackpotCollect())
            {
                _footer.ToIdleSpin();
            }
        }
        
        /// <summary>
        /// Spin is re-enabled only when none of the scatter, respins-start or respins conditions
        /// holds; otherwise the footer is left in its current state.
        /// </summary>
        private bool CanEnableSpinAfterJackpotCollect()
        {
            return !_isScatter.IsSatisfied() && !_isRespinsStart.IsSatisfied() && !_isRespin.IsSatisfied();
        }
    }
}
