/*
 * Restores a wheel bonus after a reload. It switches the jackpot panel to the "Custom" static
 * panel, shows the bet value in both footer bet fields, and republishes a positive average bet
 * from the start-game response. After awaiting ProcessBonusAsync(true), it switches the panel back
 * to "Default". It clears the shared average-bet entry only when the
 * "CurrentResponseHasAverageBet" condition is not satisfied, so the value stored at the start can
 * outlive this worker.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot421.Workers
{
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Managers;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Panel.Switcher;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers; 
using ZALVETIA.Machines.Shared.SharedServices;
using ZALVETIA.Machines.Slot.Events.BetEvents;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.Slot.Slot421.Model;
using ZALVETIA.Machines.Slot.Slot.Slot421.Providers;
using ZALVETIA.Machines.Slot.Slot.Slot421.WheelBonus;
using Slots.Common;

    public class Slot421WheelRecoveryWorker : IWorker
    {
        private readonly Slot421WheelBonusProcessor _wheelBonusProcessor;
        private readonly ISpinStopFooter _footer;
        private readonly ISlot421BetProvider _betProvider;
        private readonly IResponseProvider<Slot421MaasStartGameModel> _startGameResponseProvider;
        private readonly ISlotSharedDataStorage _sharedDataStorage;
        private readonly IActiveJackpotPanelController _activeJackpotPanelController;
        private readonly ICondition _hasAverageBet;
        private readonly IEventAggregator _eventAggregator;

        public Slot421WheelRecoveryWorker(Slot421WheelBonusProcessor wheelBonusProcessor,
            ISpinStopFooter footer,
            ISlot421BetProvider betProvider,
            IResponseProvider<Slot421MaasStartGameModel> startGameResponseProvider,
            IActiveJackpotPanelController activeJackpotPanelController,
              ISlotSharedDataStorage sharedDataStorage,
            IConditionProvider conditionProvider,
            IEventAggregator eventAggregator)
        {
            _wheelBonusProcessor = wheelBonusProcessor;
            _footer = footer;
            _betProvider = betProvider;
            _startGameResponseProvider = startGameResponseProvider;
            _activeJackpotPanelController = activeJackpotPanelController;
            _sharedDataStorage = sharedDataStorage;
            _eventAggregator = eventAggregator;
            // This condition is separate from the start-game AverageBet check at the top and is
            // read only after the bonus processing ends.
            _hasAverageBet = conditionProvider.GetCondition<ICondition>("CurrentResponseHasAverageBet");
        }

        public async Task DoWorkAsync(CancellationToken token)
        {
            // The "Custom" panel stays enabled for the whole bonus. If ProcessBonusAsync throws,
            // the switch back to "Default" and the entry clear are both skipped.
            _activeJackpotPanelController.EnableStaticPanel("Custom");
            var betValue = _betProvider.GetBetValue();
            _footer.SetTotalBet(betValue);
            _footer.SetBet(betValue);
            // Only a positive start-game AverageBet sends BetChanged (not awaited) and stores
            // "AverageBetSocialJackpot"; at zero, neither happens.
            if (_startGameResponseProvider.Current.AverageBet > 0)
            {
                _eventAggregator.SendMessageAsync(new BetChanged(betValue, betValue, BetUpdateSource.FeatureLogic, false));
                _sharedDataStorage.Set("AverageBetSocialJackpot", _startGameResponseProvider.Current.AverageBet);
            }

            // The worker's token is not passed, so cancelling it does not stop the bonus
            // processing.
            await _wheelBonusProcessor.ProcessBonusAsync(true);
            
            _activeJackpotPanelController.EnableStaticPanel("Default");
            if (!_hasAverageBet.IsSatisfied())
            {
                _sharedDataStorage.Clear("AverageBetSocialJackpot");
            }
        }
    }
}
