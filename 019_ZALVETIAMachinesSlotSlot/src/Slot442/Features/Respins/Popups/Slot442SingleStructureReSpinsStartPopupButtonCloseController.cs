/*
 * Runs the respins start popup. It creates a popup variant picked with the response's respin mode,
 * shows it, then waits until Popup.IdleAsync completes or the start button is pressed, and finally
 * hides and closes it. A linked token source ties both waits to the caller's token, and it is
 * cancelled once either wait finishes. OnStartButtonPressedAsync does no work; the button press
 * only ends the wait.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot442.Features.Respins.Popups
{
		#region Using Directives

	using System;
	using System.Threading;
	using System.Threading.Tasks;
	
	using ZALVETIA.Machines.Core.ReelNetAPI;
	using ZALVETIA.Machines.Shared.Popups.ReSpins.Data.Start;
	using ZALVETIA.Machines.Shared.Popups.ReSpins.Structures.SingleStructure.Base;
	using ZALVETIA.Machines.Slot.Slot.Slot442.Model;
	using global::Core.Utils;
	using Evtero.Ext;
	using Slots.Common.Machines.Resources;
	using Slots.Common.StagesBase;
	using Slots.Common.Helpers;
	
	#endregion
    /// <inheritdoc />
    public class Slot442SingleStructureReSpinsStartPopupButtonCloseController : SingleStructureReSpinsStartPopupControllerBase<Slot442StartReSpinsPopup>
    {
        private readonly ISlotUiControlFactory _slotUiControlFactory;
        private readonly IStageHolder _stageHolder;
        private readonly IResponseProvider<Slot442MaasSpinModel> _responseProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="Slot442SingleStructureReSpinsStartPopupButtonCloseController"/> class.
        /// </summary>
        /// <param name="slotUiControlFactory">The slot ui control factory.</param>
        /// <param name="startReSpinPopupDto">The start respin popup dto.</param>
        /// <param name="stageHolder">The stage holder.</param>
        /// <param name="responseProvider">The response provider</param>
        public Slot442SingleStructureReSpinsStartPopupButtonCloseController(
            ISlotUiControlFactory slotUiControlFactory,
            StartReSpinPopupDto startReSpinPopupDto,
            IStageHolder stageHolder,
            IResponseProvider<Slot442MaasSpinModel> responseProvider) : base(slotUiControlFactory, startReSpinPopupDto, stageHolder)
        {
            _slotUiControlFactory = slotUiControlFactory;
            _stageHolder = stageHolder;
            _responseProvider = responseProvider;
        }

        /// <inheritdoc />
        protected override async Task OnInitializeAsync()
        {
            try
            {
                // Uses the current stage's token, because this override receives none. If creation
                // is cancelled, Popup stays unassigned and InitializePopup is skipped.
                var token = _stageHolder.CurrentStage.StageCancellationToken;
                Popup = await _slotUiControlFactory.CreateAndInitializeAsync<Slot442StartReSpinsPopup>(
                    token,
                    _responseProvider.Current.RespinMode.Value());
                InitializePopup(Popup);
            }
            catch (OperationCanceledException)
            {

            }
        }
        /// <inheritdoc />
        protected override async Task OnPopupOpenedAsync(CancellationToken token)
        {
            try
            {
                await Popup.ShowAsync(token);

                using (var waitCts = CancellationTokenSource.CreateLinkedTokenSource(token))
                {
                    // Whichever task finishes first ends the wait; WhenAny does not throw for the
                    // task that is still pending.
                    await Task.WhenAny(
                        Popup.IdleAsync(waitCts.Token),
                        TaskHelpers.FromEvent(e => Popup.StartButtonPressed += e, e => Popup.StartButtonPressed -= e, waitCts.Token));
                    // Stops the still-pending wait before the popup hides; the using block then
                    // disposes the linked source.
                    waitCts.Cancel();
                }

                await Popup.HideAsync(token);
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                // Close runs on every path, including cancellation and exceptions. The null check
                // covers the case where creation was cancelled and Popup was never set.
                Popup?.Close();
            }
        }

        /// <inheritdoc />
        protected override Task OnStartButtonPressedAsync(CancellationToken token)
        {
            // Returns a completed task with no extra work.
            return Task.CompletedTask;
        }
    }
}
