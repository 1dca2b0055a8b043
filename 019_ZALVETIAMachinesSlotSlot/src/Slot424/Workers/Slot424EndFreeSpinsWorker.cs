/*
 * Winds down free spins in a fixed order. It resets the InstantWinBowl bowl, waits for the
 * end-of-free-spins popup, and sends a win event only when the spin response balance is above the
 * session's current coins. It then resets the footer win amount, clears the bowl milestones and
 * returns the background to the base game. Because the popup is awaited, the later steps run only
 * after its task completes, and none of them run if it throws.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Popups.FreeSpins.Controllers;
using ZALVETIA.Machines.Shared.Slot.BowlProgression;
using ZALVETIA.Machines.Shared.Slot.Events;
using ZALVETIA.Machines.Slot.Events;
using ZALVETIA.Machines.Shared.Slot.Footer.WinAmount;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.Slot.Slot424.Components;
using ZALVETIA.Machines.Slot.Slot.Slot424.Model;
using Slots.Common;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.Workers
{
    public class Slot424EndFreeSpinsWorker : IWorker
    {
        private readonly SlotBowlDataProvider _bowlDataProvider;
        private readonly IEventAggregator _eventAggregator;
        private readonly Slot424CustomBackgroundController _backgroundController;
        private readonly IFreeSpinEndPopupController _endPopupController;
        private readonly BowlsController _bowlsController;
        private readonly FooterWinAmountController _winAmountController;
        private readonly IResponseProvider<Slot424MaasSpinModel> _responseProvider;
        private readonly IGameSession _gameSession;

        public Slot424EndFreeSpinsWorker(SlotBowlDataProvider bowlDataProvider,
            IEventAggregator eventAggregator,
            Slot424CustomBackgroundController backgroundController,
            IFreeSpinEndPopupController endPopupController,
            BowlsController bowlsController,
            FooterWinAmountController winAmountController,
            IResponseProvider<Slot424MaasSpinModel> responseProvider,
            IGameSession gameSession)
        {
            _bowlDataProvider = bowlDataProvider;
            _eventAggregator = eventAggregator;
            _bowlsController = bowlsController;
            _winAmountController = winAmountController;
            _responseProvider = responseProvider;
            _gameSession = gameSession;
            _endPopupController = endPopupController;
            _backgroundController = backgroundController;
        }

        public async Task DoWorkAsync(CancellationToken token)
        {
            _bowlsController.Reset("InstantWinBowl");
            await _endPopupController.ShowPopupAsync(token);

            // If Current is null, the balance is null and the lifted comparison null > coins is
            // false, so no win event is sent.
            var originalBalance = _responseProvider.Current?.BalanceInCoins;
            if (originalBalance > _gameSession.CurrentCoins)
            {
                // Current is non-null here because the comparison above was true. The larger of
                // the spin win and the accumulated free-spin win is reported: for example,
                // WinAmount 50 and FreeSpinAccumulatedWin 300 send 300, passed as both event
                // arguments.
                var winAmount = Math.Max(_responseProvider.Current.WinAmount, _responseProvider.Current.FreeSpinAccumulatedWin);
                _eventAggregator.SendMessage(new SlotEvents.Win(winAmount, winAmount));
            }

            _winAmountController.Reset();
            _bowlDataProvider.ResetMilestonesModel("InstantWinBowl");
            _backgroundController.ToBaseGame();
        }
    }
}
