/*
 * Restores the respin UI when a game resumes into respins, using only the start-game response. It
 * switches the footer to respin mode and busy spin, shows the accumulated win and, in one case,
 * sends a win update. It then sets the free-spin background, shows the indicators and sends Start.
 * The work is synchronous, so the returned task is already complete.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.Components.CustomFreeSpinsIndicator;
using ZALVETIA.Machines.Shared.Slot.Components.CustomReSpinsIndicator;
using ZALVETIA.Machines.Shared.Slot.Footer;
using ZALVETIA.Machines.Shared.Slot.Footer.WinAmount;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.Events.RespinEvents;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.Slot.Slot417.Features.Respins.Background;
using ZALVETIA.Machines.Slot.Slot.Slot417.Model;
using Slots.Common;

namespace ZALVETIA.Machines.Slot.Slot.Slot417.Features.Respins.Workers
{
    public class Slot417ReSpinsRecoveryWorker : IWorker
    {
        private readonly IResponseProvider<Slot417MaasStartGameModel> _startGameResponseProvider;
        private readonly Slot417BackgroundController _backgroundController;
        private readonly IFooterWinAmountController _footerWinAmountController;
        private readonly ICustomReSpinsIndicatorController _reSpinCounterController;
        private readonly ICustomFreeSpinsIndicatorController _freeSpinCounterController;
        
        private readonly IEventAggregator _eventAggregator;
        private readonly ISpinStopFooter _footer;
        /// <summary>
        /// True when there is no accumulated win, when there are no free spins at all, or when free
        /// spins remain. When it is true, no extra win update is sent.
        /// </summary>
        private readonly ICondition _hasSpinsLeftInFreeSpinOrNoAccumulatedWin;
        private readonly ICondition _isFreeSpinMode;

        public Slot417ReSpinsRecoveryWorker(
            ISpinStopFooter footer,
            IEventAggregator eventAggregator,
            IResponseProvider<Slot417MaasStartGameModel> startGameResponseProvider,
            ICustomReSpinsIndicatorController reSpinCounterController,
            Slot417BackgroundController backgroundController,
            IFooterWinAmountController footerWinAmountController,
            IConditionProvider conditionProvider,
            ICustomFreeSpinsIndicatorController freeSpinCounterController)
        {
            _footer = footer;
            _eventAggregator = eventAggregator;
            _startGameResponseProvider = startGameResponseProvider;
            _reSpinCounterController = reSpinCounterController;
            _backgroundController = backgroundController;
            _footerWinAmountController = footerWinAmountController;
            _freeSpinCounterController = freeSpinCounterController;
            _hasSpinsLeftInFreeSpinOrNoAccumulatedWin = new FuncCondition(() => 
                _startGameResponseProvider.Current.AccumulatedWin == 0 ||
                _startGameResponseProvider.Current.TotalFreeSpinAmount == 0 ||
                _startGameResponseProvider.Current.FreeSpins.CurrentFreeSpinAmount > 0);
            // Free-spin mode holds when either of the two named conditions is satisfied.
            _isFreeSpinMode = conditionProvider.GetCondition<ICondition>("IsRestoreLastFreeSpin")
                .Or(conditionProvider.GetCondition<ICondition>("IsFreeSpins"));
        }

        public Task DoWorkAsync(CancellationToken token)
        {
            _footer.SetReSpinMode(true);

            _footer.ToBusySpin();
            
            // The footer amount is always set; the win event below is sent only in the case that
            // SetWinAmountWhenNoSpinsLeftInFreeSpins picks.
            _footerWinAmountController.SetAmount(_startGameResponseProvider.Current.AccumulatedWin);
            
            SetWinAmountWhenNoSpinsLeftInFreeSpins();
            
            _backgroundController.ChangeToFreeSpinBackground();

            // The free-spin indicator is shown only in free-spin mode, while the respin indicator
            // is always shown.
            if (_isFreeSpinMode.IsSatisfied())
            {
                _freeSpinCounterController.ShowIndicator(true);
            }
            
            _reSpinCounterController.ShowIndicator(true);

            _eventAggregator.SendMessage<Start>();
            
            return Task.CompletedTask;
        }

        /// <summary>
        /// Sends the update only when the win is non-zero, free spins exist and none remain. For
        /// example, a win of 500, a total of 10 and a current amount of 0 send it. The send is not
        /// awaited.
        /// </summary>
        private void SetWinAmountWhenNoSpinsLeftInFreeSpins()
        {
            if (_hasSpinsLeftInFreeSpinOrNoAccumulatedWin.IsSatisfied())
            {
                return;
            }

            _eventAggregator.SendMessageAsync(
                new DefaultUpdateWinEvent(_startGameResponseProvider.Current.AccumulatedWin));
        }
    }
}
