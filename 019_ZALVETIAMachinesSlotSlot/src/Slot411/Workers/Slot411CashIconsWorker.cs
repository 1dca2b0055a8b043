/*
 * Runs the cash-icon step of a Slot411 spin. It creates the icons, reveals them in regular or
 * fast-spin style, records how far the reveal got, refreshes the reels, removes the icons and,
 * outside free spins, puts the win on the footer. When fast spin is on, the work runs detached on
 * the current stage's cancellation token, so the caller does not wait. Otherwise it is awaited on
 * the caller's token. Errors are logged and not rethrown, so a failed step never fails the worker.
 */
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.FastSpin;
using ZALVETIA.Machines.Shared.Slot.Footer.WinAmount;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.Slot.Slot377.Features;
using ZALVETIA.Machines.Slot.Slot.Slot377.Features.CashIcons;
using ZALVETIA.Machines.Slot.Slot.Slot377.Features.FlyingIcons;
using ZALVETIA.Machines.Slot.Slot.Slot377.Model;
using ZALVETIA.Machines.Slot.Slot.Slot411.Animation;
using Slots.Common.Helpers;
using Slots.Common.StagesBase;
using System;
using System.Threading;
using System.Threading.Tasks;
using XLog;

namespace ZALVETIA.Machines.Slot.Slot.Slot411.Workers
{
    public class Slot411CashIconsWorker : IWorker
    {
        private static readonly Logger Log = LogManager.Default.GetLogger(nameof(Slot411CashIconsWorker));
        private readonly Slot377SpinReelStateController _spinReelStateController;
        private readonly Slot411CashIconsRevealController _revealController;
        private readonly Slot377CashIconsProcessor _cashIconsProcessor;
        private readonly Slot377FlyingCashIconsController _flyingCashIconsController;
        private readonly IResponseProvider<Slot377MaasSpinModel> _responseProvider;
        private readonly IFooterWinAmountController _footerWinAmountController;
        private readonly ISlotFastSpinConditionProvider _fastSpinConditionProvider;
        private readonly IStageHolder _stageHolder;
        
        public Slot411CashIconsWorker(Slot377SpinReelStateController spinReelStateController,
            Slot411CashIconsRevealController revealController,
            Slot377CashIconsProcessor cashIconsProcessor,
            Slot377FlyingCashIconsController flyingCashIconsController,
            IResponseProvider<Slot377MaasSpinModel> responseProvider,
            IFooterWinAmountController footerWinAmountController,
            ISlotFastSpinConditionProvider fastSpinConditionProvider,
            IStageHolder stageHolder)
        {
            _spinReelStateController = spinReelStateController;
            _revealController = revealController;
            _cashIconsProcessor = cashIconsProcessor;
            _flyingCashIconsController = flyingCashIconsController;
            _responseProvider = responseProvider;
            _footerWinAmountController = footerWinAmountController;
            _fastSpinConditionProvider = fastSpinConditionProvider;
            _stageHolder = stageHolder;
        }

        public async Task DoWorkAsync(CancellationToken token)
        {
            if (_fastSpinConditionProvider.IsFastSpinEnabled())
            {
                // This task is not awaited. It is tied to the stage's token, not the worker's
                // token, so it can outlive this call and is cut off only when the stage is
                // cancelled.
                CashIconsAsync(_stageHolder.CurrentStage.StageCancellationToken).TrackError();
            }
            else
            {
                await CashIconsAsync(token);
            }
        }

        private async Task CashIconsAsync(CancellationToken token)
        {
            try
            {
                int revealedIndex = -1;
                // Only a cancellation from CreateIcons is swallowed here. Any exception from the
                // later steps goes to the outer handler, which skips the rest, including
                // RemoveIcons.
                try
                {
                    await _cashIconsProcessor.CreateIcons(token);
                }
                catch (OperationCanceledException)
                {
                }

                // If the token was cancelled, for example during CreateIcons, the reveal is
                // skipped and the progress is set to 0. The reel update below is also skipped, but
                // the icons are still removed.
                if (token.IsCancellationRequested)
                {
                    revealedIndex = 0;
                }
                else if (_fastSpinConditionProvider.IsFastSpinEnabled())
                {
                    revealedIndex = await _revealController.RevealFastSpinCashIconsAsync(token);
                }
                else
                {
                    revealedIndex = await _revealController.RevealCashIconsAsync(token);
                }
                
                // The reveal result, or 0 after cancellation, is handed to the flying-icons
                // controller as its reveal progress. Its starting value of -1 is always
                // overwritten before this point.
                _flyingCashIconsController.RevealIndexProgress = revealedIndex;
                if (!token.IsCancellationRequested)
                {
                    _spinReelStateController.UpdateReels();
                }

                _cashIconsProcessor.RemoveIcons();
                // The footer gets the win only in a plain spin: both free-spin counts are 0 and
                // the win is positive. For example, with 0 current, 0 total and a win of 150, it
                // is set to 150. With 2 free spins left, it is not set.
                if (_responseProvider.Current.CurrentFreeSpinCount == 0 && _responseProvider.Current.TotalFreeSpinCount == 0 && _responseProvider.Current.WinAmount > 0)
                {
                    _footerWinAmountController.SetAmount(_responseProvider.Current.WinAmount);
                }
            }
            catch (Exception e)
            {
                // Logging is the only handling, so in the detached fast-spin path this is where
                // failures end up.
                Log.Error(e.Message, e);
            }
        }
    }
}
