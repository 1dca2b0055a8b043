/*
 * Starts a wheel bonus triggered by a spin. It refreshes the bet, clears the footer win, announces
 * the spin response's average bet when positive, and runs the wheel processor, which picks the
 * super or regular wheel by the IsSuperWheelTrigger condition. When the final response routes back
 * to normal spins, it restores the bet display from the feature manager, clears the stored average
 * bet and processes sticky icons.
 */
using System.Threading;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Managers;
using ZALVETIA.Machines.Shared.Managers;
using ZALVETIA.Machines.Shared.SharedServices;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.Events.BetEvents;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.Slot.Slot450.Features.Frames.Sticky.Processors;
using ZALVETIA.Machines.Slot.Slot.Slot450.Model;
using ZALVETIA.Machines.Slot.Slot.Slot450.Providers;
using Newtonsoft.Json.Linq;
using Slots.Common;
using Slots.Common.BlockingAction;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Features.Wheel.Workers
{
    public class Slot450WheelWorker : IWorker
    {
        private readonly Slot450WheelProcessor _wheelBonusProcessor;
        private readonly ISpinStopFooter _footer;
        private readonly ISlotSharedDataStorage _sharedDataStorage;
        private readonly IEventAggregator _eventAggregator;
        private readonly IResponseProvider<Slot450MaasSpinModel> _responseProvider;
        private readonly ISlot450BetProvider _betProvider;
        private readonly GameFeatureManager _featureManager;
        private readonly ISlot450StickyIconProcessor _stickyIconProcessor;
       
        private readonly ICondition _isSuperWheelTrigger;
       


        public Slot450WheelWorker(
            Slot450WheelProcessor wheelBonusProcessor,
            IConditionProvider conditionProvider,
            ISpinStopFooter footer,
            ISlotSharedDataStorage sharedDataStorage,
            IEventAggregator eventAggregator,
            IResponseProvider<Slot450MaasSpinModel> responseProvider,
            ISlot450BetProvider betProvider,
            GameFeatureManager featureManager,
            ISlot450StickyIconProcessor stickyIconProcessor
            )
        {
            _wheelBonusProcessor = wheelBonusProcessor;
            _footer = footer;
            _sharedDataStorage = sharedDataStorage;
            _eventAggregator = eventAggregator;
            _responseProvider = responseProvider;
            _betProvider = betProvider;
            _featureManager = featureManager;
            _stickyIconProcessor = stickyIconProcessor;
            _isSuperWheelTrigger = conditionProvider.GetCondition<ICondition>("IsSuperWheelTrigger");
        }

        public async System.Threading.Tasks.Task DoWorkAsync(CancellationToken token)
        {
            _betProvider.UpdateBetIfNeeded();
            var lastBetValue = _betProvider.GetBetValue();
            // Cleared before ProcessBonusAsync runs, which resets and sets its own win amount.
            _footer.ResetWin();
            // With no current response, the lifted comparison null > 0 is false, so the block is
            // skipped.
            if (_responseProvider.Current?.AverageBet > 0)
            {
                _eventAggregator.SendMessageAsync(new BetChanged(lastBetValue,
                    lastBetValue, BetUpdateSource.AverageBetIndication, isMultyplyBet: false));
                 _sharedDataStorage.Set("AverageBetSocialJackpot",
                    _responseProvider.Current.AverageBet);
            }
            
            // Cancellation is swallowed inside ProcessBonusAsync, so after it execution still
            // reaches the route check below.
            await _wheelBonusProcessor.ProcessBonusAsync(_isSuperWheelTrigger.IsSatisfied());
           
            // Only a "spin" route ends the bonus here; any other route leaves the bet display and
            // the stored average bet unchanged.
            if (_responseProvider.Current?.NextRoute == "spin")
            {
                // Unlike the earlier message, old and new values come from the feature manager's
                // FeatureValue and TotalFeatureValue, and it uses SendMessage rather than
                // SendMessageAsync.
                _eventAggregator.SendMessage(new BetChanged(
                    _featureManager.FeatureValue,
                    _featureManager.TotalFeatureValue,
                    BetUpdateSource.AverageBetIndication, isMultyplyBet: false
                    ));
                _sharedDataStorage.Clear("AverageBetSocialJackpot");
                // Receives this worker's token, not the stage token used inside the processor.
                await _stickyIconProcessor.ProcessStickyIconsAsync(token, true, false);
            }
        }
    }
}
