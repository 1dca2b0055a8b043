/*
 * Shows the free spins trigger popup, set up with the frame count before base initialisation. It
 * waits until either the popup's idle task finishes or the start button is pressed, then hides the
 * popup. Cancellation of the outer token ends these steps silently, and the popup is closed in
 * every case. The start-button override adds no work of its own.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Common.UI.UserInterface.Popups.FreeSpins.SeparatePopups.Base;
using ZALVETIA.Machines.Shared.Popups.FreeSpins.Structures.SeparatePopups.Base;
using ZALVETIA.Machines.Slot.Slot.Slot450.Features.FreeSpin.Popups.Data;
using ZALVETIA.Machines.Slot.Slot.Slot450.Features.FreeSpin.UI.Popups;
using Evtero.Scene.V3;
using Slots.Common.Helpers;
using Slots.Common.Machines.Resources;
using Slots.Common.Screen;
using Slots.Common.StagesBase;
using Core.Utils;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Features.FreeSpin.Popups.Controllers
{
    public class Slot450FreeSpinsTriggerPopupController : SeparatePopupsFreeSpinsTriggerPopupControllerBase<Slot450FreeSpinsTriggerPopup>
    {
        private readonly Slot450StartFreeSpinsPopupDto _startFreeSpinDto;

        public Slot450FreeSpinsTriggerPopupController(
            ISlotUiControlFactory controlFactory,
            IStageHolder stageHolder,
            Slot450StartFreeSpinsPopupDto startFreeSpinDto) : base(controlFactory, stageHolder, startFreeSpinDto)
        {
            _startFreeSpinDto = startFreeSpinDto;
        }

        protected override async Task PopupOpenedAsync(CancellationToken token)
        {
            try
            {
                await Popup.ShowAsync(token);

                // The linked source lets the unfinished wait be cancelled without cancelling the
                // caller's token.
                using (var waitCts = CancellationTokenSource.CreateLinkedTokenSource(token))
                {
                    // Whichever finishes first wins: the idle task or the task built from the
                    // StartButtonPressed event, whose handler is attached and detached through
                    // these lambdas.
                    await Task.WhenAny(Popup.IdleAsync(waitCts.Token), TaskUtils
                        .FromEvent(e => Popup.StartButtonPressed += e, e => Popup.StartButtonPressed -= e, waitCts.Token));
                    // Cancels the wait that did not finish, before the linked source is disposed.
                    waitCts.Cancel();
                }

                // Hiding uses the outer token, so it still runs after the inner wait was
                // cancelled.
                await Popup.HideAsync(token);
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                // Runs after success, cancellation or any other exception; the null check covers a
                // popup that was never created.
                Popup?.Close();
            }
        }

        protected override void InitializePopup(Slot450FreeSpinsTriggerPopup popup)
        {
            // Set before base initialisation so the count is already in place when the base
            // prepares the popup.
            popup.SetFramesCount(_startFreeSpinDto.FramesCount);

            base.InitializePopup(popup);
        }

        protected override Task StartButtonPressedAsync(CancellationToken token)
        {
            return Task.CompletedTask;
        }
    }
}
