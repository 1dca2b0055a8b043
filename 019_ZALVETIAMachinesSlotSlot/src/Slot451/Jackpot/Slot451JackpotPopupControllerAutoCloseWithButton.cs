/*
 * Shows a jackpot popup and, when the DTO carries an additional multiplier above 1, plays a reveal
 * that raises the shown win. PopupOpenedAsync first shows the popup. For the reveal, it waits
 * AfterJackpotPopupDelay, sets and enables the multiplier text, and counts the win label up to the
 * multiplied amount. It then waits until the popup goes idle or the close button is pressed,
 * whichever comes first, and hides the popup. Cancellation is swallowed, and Close runs in the
 * finally block on every exit path.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Popups.Jackpot;
using ZALVETIA.Machines.Shared.Popups.Jackpot.Controllers.Popup;
using ZALVETIA.Machines.Shared.Popups.Jackpot.Data;
using ZALVETIA.Machines.Shared.Popups.Jackpot.Factory;
using ZALVETIA.Machines.Shared.Popups.Jackpot.Mapping;
using ZALVETIA.Machines.Slot.Slot.Slot451.Configs;
using Evtero;
using Slots.Common.Helpers;
using Slots.Common.StagesBase;
using Core.Utils;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.Jackpot
{
    public class Slot451JackpotPopupControllerAutoCloseWithButton : JackpotPopupControllerAutoCloseWithButton
    {
        /// <summary>
        /// Holds the two delays the reveal uses: the pause after the popup shows and the duration
        /// of the count-up.
        /// </summary>
        private readonly Slot451ReelStopConfig _reelStopConfig;

        public Slot451JackpotPopupControllerAutoCloseWithButton(
            Slot451ReelStopConfig reelStopConfig,
            IStageHolder stageHolder,
            IJackpotPopupFactoryAggregator popupFactory,
            IJackpotPopupTypeMapping jackpotPopupTypeMapping,
            JackpotPopupDto popupDto
        ) : base(stageHolder, popupFactory, jackpotPopupTypeMapping, popupDto)
        {
            _reelStopConfig = reelStopConfig;
        }
        
        protected override async Task PopupOpenedAsync(CancellationToken token)
        {
            try
            {
                await Popup.ShowAsync(token);

                // AdditionalData must hold a boxed int. A null value or another boxed type throws
                // from this unboxing cast, and only OperationCanceledException is caught below,
                // though Close still runs.
                var additionalMultiplier = (int) PopupDto.AdditionalData;
                // A multiplier of 0 or 1 skips the whole reveal and goes straight to the wait for
                // idle or close.
                if (additionalMultiplier > 1)
                {
                    await GameTimer.Wait(_reelStopConfig.AfterJackpotPopupDelay, null, token).WithCancellation(token);

                    // This cast requires the popup to be a Slot451JackpotPopup; any other
                    // JackpotPopup throws here.
                    var popup = (Slot451JackpotPopup) Popup;
                    
                    popup.SetAdditionalMultiplier(additionalMultiplier);
                    popup.EnableAdditionalMultiplier(true);
                    // The new amount is WinAmount times the multiplier. For example, 5000 with
                    // multiplier 3 counts up to 15000, and AdditionalMultiplierJackpotPopupDelay
                    // is used as the animation duration.
                    await popup.AnimateNewTextAsync(
                        PopupDto.WinAmount * additionalMultiplier,
                        _reelStopConfig.AdditionalMultiplierJackpotPopupDelay,
                        token
                    );
                }

                // A linked source lets this method cancel whichever wait loses the race without
                // cancelling the caller's token. Cancelling the caller's token still cancels both
                // waits.
                using (var waitCts = CancellationTokenSource.CreateLinkedTokenSource(token))
                {
                    await Task.WhenAny(
                        Popup.IdleAsync(waitCts.Token),
                        TaskUtils.FromEvent(
                            e => { Popup.CloseButtonPressed += e; },
                            e => { Popup.CloseButtonPressed -= e; },
                            waitCts.Token
                        )
                    );
                    // Cancelling after WhenAny stops the other wait. For the event wait, this is
                    // what ends its subscription to CloseButtonPressed.
                    waitCts.Cancel();
                }

                // HideAsync runs only after a normal finish of the wait. If cancelled, control
                // jumps to the catch and the popup is closed without hiding.
                await Popup.HideAsync(token);
            }
            catch (OperationCanceledException)
            {
                // ignored
            }
            finally
            {
                Popup.Close();
            }
        }
    }
}
