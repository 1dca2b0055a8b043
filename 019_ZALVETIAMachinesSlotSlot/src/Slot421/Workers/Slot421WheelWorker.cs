/*
 * Wraps a wheel bonus in the base game's setup and teardown. It zeroes the displayed win when no
 * free spins are counted, switches the jackpot panel to its "Custom" layout and, when the response
 * carries an average bet, stores it for the social jackpot. It then runs the bonus processor in
 * non-recovery mode and switches back to the "Default" panel afterwards.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Panel.Switcher;
using ZALVETIA.Machines.Shared.Slot.Footer;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Shared.SharedServices;
using ZALVETIA.Machines.Slot.Slot.Slot421.Model;
using ZALVETIA.Machines.Slot.Slot.Slot421.WheelBonus;
using Slots.Common;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.Workers
{
    public class Slot421WheelWorker : IWorker
    {
        private readonly Slot421WheelBonusProcessor _wheelBonusProcessor;
        private readonly IActiveJackpotPanelController _activeJackpotPanelController;
        private readonly ISlotSharedDataStorage _sharedDataStorage;
        private readonly ICondition _hasAverageBet;
        private readonly IResponseProvider<Slot421MaasSpinModel> _responseProvider;
        private readonly IEventAggregator _eventAggregator;

        public Slot421WheelWorker(Slot421WheelBonusProcessor wheelBonusProcessor,
            IActiveJackpotPanelController activeJackpotPanelController,
            IConditionProvider conditionProvider,
            ISlotSharedDataStorage sharedDataStorage,
            IResponseProvider<Slot421MaasSpinModel> responseProvider,
            Slot421WheelSoundController soundController,
            IEventAggregator eventAggregator)
        {
            _wheelBonusProcessor = wheelBonusProcessor;
            _activeJackpotPanelController = activeJackpotPanelController;
            _sharedDataStorage = sharedDataStorage;
            _responseProvider = responseProvider;
            _eventAggregator = eventAggregator;
            _hasAverageBet = conditionProvider.GetCondition<ICondition>("CurrentResponseHasAverageBet");
        }
        
        /// <summary>
        /// The token is not passed on; the processor follows the stage token instead.
        /// </summary>
        public async Task DoWorkAsync(CancellationToken token)
        {
            if (_responseProvider.Current.TotalFreeSpinCount == 0)
            {
                // Sent without awaiting, so the bonus starts without waiting for the win display
                // to update.
                _eventAggregator.SendMessageAsync(new DefaultUpdateWinEvent(0));
            }

            _activeJackpotPanelController.EnableStaticPanel("Custom");
            if (_hasAverageBet.IsSatisfied())
            {
                _sharedDataStorage.Set<long>("AverageBetSocialJackpot", _responseProvider.Current.AverageBet);
            }
            await _wheelBonusProcessor.ProcessBonusAsync();
            
            _activeJackpotPanelController.EnableStaticPanel("Default");
            // The condition is checked again after the bonus, so the stored average bet stays if
            // the latest response still has one and is cleared otherwise.
            if (!_hasAverageBet.IsSatisfied())
            {
                _sharedDataStorage.Clear("AverageBetSocialJackpot");
            }
        }
    }
}
