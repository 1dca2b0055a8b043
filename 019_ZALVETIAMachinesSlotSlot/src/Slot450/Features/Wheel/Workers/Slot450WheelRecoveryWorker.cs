/*
 * Resumes an interrupted wheel bonus. It refreshes the bet and announces the start-game response's
 * average bet when that bet is positive. It then runs the wheel processor in recovery mode and
 * afterwards clears the stored average bet unless the HasAverageBet condition holds.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Managers;
using ZALVETIA.Machines.Shared.SharedServices;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.Events.BetEvents;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.Slot.Slot450.Model;
using ZALVETIA.Machines.Slot.Slot.Slot450.Providers;
using ZALVETIA.Machines.Slot.Slot.Slot450.Providers.Wheel;
using Slots.Common;
using Slots.Common.BlockingAction;
using XLog;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Features.Wheel.Workers
{
    public class Slot450WheelRecoveryWorker : IWorker
    {
        private readonly Slot450WheelProcessor _wheelBonusProcessor;
        private readonly ISlot450BetProvider _betProvider;
        private readonly ISpinStopFooter _footer;
        private readonly IResponseProvider<Slot450MaasStartGameModel> _startGameResponseProvider;
        private readonly IEventAggregator _eventAggregator;
        private readonly ISlotSharedDataStorage _sharedDataStorage;
        private readonly ICondition _isSuperWheel;
        private readonly ICondition _hasAverageBet;


        public Slot450WheelRecoveryWorker(
            Slot450WheelProcessor wheelBonusProcessor,
            IConditionProvider conditionProvider,
            ISlot450BetProvider betProvider,
            ISpinStopFooter footer,
            IResponseProvider<Slot450MaasStartGameModel> startGameResponseProvider,
            IEventAggregator eventAggregator,
            ISlotSharedDataStorage sharedDataStorage)
        {
            _wheelBonusProcessor = wheelBonusProcessor;
            _betProvider = betProvider;
            _footer = footer;
            _startGameResponseProvider = startGameResponseProvider;
            _eventAggregator = eventAggregator;
            _sharedDataStorage = sharedDataStorage;
            _isSuperWheel = conditionProvider.GetCondition<ICondition>("IsSuperWheelRecovery");
            _hasAverageBet = conditionProvider.GetCondition<ICondition>("HasAverageBet");
        }

        public async Task DoWorkAsync(CancellationToken token)
        {
            // The bet is refreshed before it is read, so BetChanged carries the updated value.
            _betProvider.UpdateBetIfNeeded();
            var lastBetValue = _betProvider.GetBetValue();

            // Current must be non-null here, because AverageBet is read without a null check.
            if (_startGameResponseProvider.Current.AverageBet > 0)
            {
                // Old and new values are the same bet, with the AverageBetIndication source; the
                // send is not awaited, and the average bet is then stored under
                // "AverageBetSocialJackpot".
                _eventAggregator.SendMessageAsync(new BetChanged(lastBetValue,
                    lastBetValue, BetUpdateSource.AverageBetIndication, isMultyplyBet: false));
                _sharedDataStorage.Set("AverageBetSocialJackpot",
                    _startGameResponseProvider.Current.AverageBet);
            }

            // IsSuperWheelRecovery picks the super or regular wheel; isRecovery makes
            // ProcessBonusAsync collect the prize instead of playing the show animation.
            await _wheelBonusProcessor.ProcessBonusAsync(_isSuperWheel.IsSatisfied(), isRecovery: true);
            // Runs after the whole bonus, including any chained wheel rounds, has finished or been
            // cancelled.
            if (!_hasAverageBet.IsSatisfied())
                _sharedDataStorage.Clear("AverageBetSocialJackpot");
        }
    }
}
