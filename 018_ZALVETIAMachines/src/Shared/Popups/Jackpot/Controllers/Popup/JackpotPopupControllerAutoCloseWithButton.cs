/*
 * Builds a jackpot popup through the factory aggregator, picking its type from the jackpot's id
 * and setting its win from the data. Once the popup reports it has opened, the controller plays
 * it: show, then wait for the idle to end or the close button, whichever comes first, then hide
 * and close. It shows the popup modally on the current stage and completes with Unit when that
 * show returns. A subclass can override PopupOpenedAsync to play more. Stopping closes the popup,
 * and disposing unhooks the opened handler and disposes it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Core.Utils;
using Evtero;
using Slots.Common.Controllers;
using Slots.Common.StagesBase;
using ZALVETIA.Common.UI.UserInterface.Popups.Jackpot;
using ZALVETIA.Machines.Shared.Popups.Jackpot.Data;
using ZALVETIA.Machines.Shared.Popups.Jackpot.Factory;
using ZALVETIA.Machines.Shared.Popups.Jackpot.Mapping;

namespace ZALVETIA.Machines.Shared.Popups.Jackpot.Controllers.Popup
{
    /// <summary>
    /// Opens a won jackpot's popup over the slot (its type by the jackpot's id, its win the jackpot's): shown, then
    /// closed by its idle's end or its close button, whichever is first, then hidden; a machine's controller may
    /// play more once it is opened. It is closed as the controller stops.
    /// </summary>
    public class JackpotPopupControllerAutoCloseWithButton : ControllerWithResultBase<Unit>
    {
        private readonly IStageHolder _stageHolder;
        private readonly IJackpotPopupFactoryAggregator _popupFactory;
        private readonly IJackpotPopupTypeMapping _jackpotPopupTypeMapping;

        public JackpotPopupControllerAutoCloseWithButton(IStageHolder stageHolder, IJackpotPopupFactoryAggregator popupFactory,
            IJackpotPopupTypeMapping jackpotPopupTypeMapping, JackpotPopupDto popupDto)
        {
            _stageHolder = stageHolder;
            _popupFactory = popupFactory;
            _jackpotPopupTypeMapping = jackpotPopupTypeMapping;
            PopupDto = popupDto;
        }

        protected JackpotPopup Popup { get; private set; }

        protected JackpotPopupDto PopupDto { get; }

        private CancellationToken Token => _stageHolder.CurrentStage.StageCancellationToken;

        protected override async Task OnInitializeAsync()
        {
            // The win is set before the popup is shown, so it is already in place when the popup
            // opens.
            Popup = await _popupFactory.CreatePopupAsync(_jackpotPopupTypeMapping.GetType(PopupDto.JackpotId), Token);
            Popup.SetWin(PopupDto.WinAmount);
            Popup.OnOpened += OnPopupOpened;
        }

        private async void OnPopupOpened()
        {
            await PopupOpenedAsync(Token);
        }

        /// <summary>
        /// If the token is cancelled, the rest of the sequence is skipped silently, and the finally
        /// block still closes the popup.
        /// </summary>
        protected virtual async Task PopupOpenedAsync(CancellationToken token)
        {
            try
            {
                await Popup.ShowAsync(token);
                // A linked source lets the losing wait be cancelled without cancelling the stage's
                // own token.
                using (var waitCts = CancellationTokenSource.CreateLinkedTokenSource(token))
                {
                    // Whichever ends first wins. For example, a close-button press during the idle
                    // ends the wait at once.
                    await Task.WhenAny(
                        Popup.IdleAsync(waitCts.Token),
                        TaskUtils.FromEvent(e => { Popup.CloseButtonPressed += e; }, e => { Popup.CloseButtonPressed -= e; }, waitCts.Token));
                    // Cancels whichever wait did not finish, so it stops running once the popup
                    // moves on.
                    waitCts.Cancel();
                }
                await Popup.HideAsync(token);
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                // The popup closes whether the sequence finished, was cancelled or threw.
                Popup.Close();
            }
        }

        protected override async void OnStart()
        {
            await _stageHolder.CurrentStage.Screen.ShowModalPopupV3Async(Popup, Token);
            Complete(Unit.Nothing);
        }

        protected override void OnStop()
        {
            // Popup is null if the controller stops before creation finished.
            Popup?.Close();
        }

        protected override void OnDispose()
        {
            if (Popup == null)
                return;
            Popup.OnOpened -= OnPopupOpened;
            Popup.Dispose();
        }
    }
}
