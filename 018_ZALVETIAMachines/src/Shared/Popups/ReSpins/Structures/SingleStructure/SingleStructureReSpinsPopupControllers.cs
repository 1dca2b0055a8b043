/*
 * Both re-spins popup controllers follow the same steps. OnInitializeAsync makes the popup from
 * its scene id, OnStart shows it as a modal through the current stage's screen, and the controller
 * completes with Unit once that call returns. The popup's OnOpened event runs its show, idle and
 * hide, and the closing structure decides whether a button press may end the idle early. Both take
 * their token from the current stage rather than from the popup manager's token, which reaches
 * them only as Stop closing the popup.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Evtero;
using Slots.Common.Controllers;
using Slots.Common.Machines.Resources;
using Slots.Common.StagesBase;
using ZALVETIA.Common.UI.UserInterface.Popups.ReSpin.SingleStructure.End;
using ZALVETIA.Common.UI.UserInterface.Popups.ReSpin.SingleStructure.Start;
using ZALVETIA.Machines.Shared.Popups.ReSpins.Data.End;
using ZALVETIA.Machines.Shared.Popups.ReSpins.Data.Start;
using ZALVETIA.Machines.Shared.Popups.ReSpins.Structures.SingleStructure.Base;

namespace ZALVETIA.Machines.Shared.Popups.ReSpins.Structures.SingleStructure
{
    /// <summary>
    /// The re-spins' start popup of the single structure where the machine gives no form of its own (its scene
    /// `start_respins`, as the start popup names it): shown, then closed by its start button (where
    /// its closing structure has one, or by its idle's end, whichever is first) or by its idle's end, then hidden.
    /// </summary>
    public class SingleStructureReSpinsStartPopupController : SingleStructureReSpinsStartPopupControllerBase<StartReSpinsPopup>
    {
        /// <summary>
        /// The scene id the control factory loads the popup by.
        /// </summary>
        public const string PopupId = "start_respins";

        /// <summary>
        /// The base class keeps its own copies private, so the factory and stage holder are held
        /// again here for OnInitializeAsync.
        /// </summary>
        private readonly ISlotUiControlFactory _controlFactory;
        private readonly IStageHolder _stageHolder;
        private readonly PopupClosingStructureType _closingStructureType;

        /// <summary>
        /// The DTO comes from the popup manager's TypedParameter and the closing structure from the
        /// module's.
        /// </summary>
        public SingleStructureReSpinsStartPopupController(ISlotUiControlFactory slotUiControlFactory, StartReSpinPopupDto startReSpinPopupDto,
            IStageHolder stageHolder, PopupClosingStructureType closingStructureType)
            : base(slotUiControlFactory, startReSpinPopupDto, stageHolder)
        {
            _controlFactory = slotUiControlFactory;
            _stageHolder = stageHolder;
            _closingStructureType = closingStructureType;
        }

        /// <summary>The structures whose popups have a button to close them (as the free spins' popups read them).</summary>
        public static bool ClosesByButton(PopupClosingStructureType closingStructureType) => closingStructureType is
            PopupClosingStructureType.ButtonClose or PopupClosingStructureType.AutoCloseWithButton or PopupClosingStructureType.PopupsHaveExitButtons;

        /// <summary>
        /// This must set Popup, because the base OnStart shows nothing and completes at once when
        /// Popup is null.
        /// </summary>
        protected override async Task OnInitializeAsync()
        {
            Popup = await _controlFactory.CreateAndInitializeAsync<StartReSpinsPopup>(_stageHolder.CurrentStage.StageCancellationToken, PopupId);
            // Sets the re-spins count and hooks OnOpened and StartButtonPressed to the base
            // handlers, which the base unhooks in OnDispose.
            InitializePopup(Popup);
        }

        /// <summary>
        /// Reached through the base's async void OnOpened handler, which swallows
        /// OperationCanceledException.
        /// </summary>
        protected override async Task OnPopupOpenedAsync(CancellationToken token)
        {
            try
            {
                await Popup.ShowAsync(token);
                // The idle is started before the wait so it runs while the button is being
                // watched.
                var idle = Popup.IdleAsync(token);
                // With ButtonClose, for example, a press one second in ends the wait even though
                // the idle is still running; other structures wait for the idle alone.
                if (ClosesByButton(_closingStructureType))
                {
                    // RunContinuationsAsynchronously keeps the rest of this method from running
                    // inside the button's event call.
                    var pressed = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                    Action onPressed = () => pressed.TrySetResult(true);
                    // This handler sits beside the base's own StartButtonPressed handler, which
                    // does nothing here.
                    Popup.StartButtonPressed += onPressed;
                    // WhenAny does not rethrow a cancelled or faulted idle, so the code goes on to
                    // HideAsync.
                    await Task.WhenAny(idle, pressed.Task);
                    Popup.StartButtonPressed -= onPressed;
                }
                else
                {
                    await idle;
                }

                await Popup.HideAsync(token);
            }
            finally
            {
                // Close runs whether the sequence finished or threw.
                Popup.Close();
            }
        }

        /// <summary>
        /// A press needs no action of its own, because the wait in OnPopupOpenedAsync already
        /// listens for it.
        /// </summary>
        protected override Task OnStartButtonPressedAsync(CancellationToken token) => Task.CompletedTask;
    }

    /// <summary>
    /// The re-spins' end popup of the single structure (its scene `end_respins`, invented after the start's): the
    /// re-spins' win and count, shown, closed as the start popup is, then hidden.
    /// </summary>
    public class SingleStructureReSpinsEndPopupController : ControllerWithResultBase<Unit>
    {
        public const string PopupId = "end_respins";

        private readonly ISlotUiControlFactory _controlFactory;
        private readonly IStageHolder _stageHolder;
        private readonly EndReSpinPopupDto _data;
        private readonly PopupClosingStructureType _closingStructureType;
        /// <summary>
        /// Null until OnInitializeAsync sets it; OnStop and OnDispose allow for that.
        /// </summary>
        private EndReSpinsPopup _popup;

        public SingleStructureReSpinsEndPopupController(ISlotUiControlFactory controlFactory, IStageHolder stageHolder, EndReSpinPopupDto data,
            PopupClosingStructureType closingStructureType)
        {
            _controlFactory = controlFactory;
            _stageHolder = stageHolder;
            _data = data;
            _closingStructureType = closingStructureType;
        }

        /// <summary>
        /// OnStart shows _popup without a null check, so it relies on this having run first.
        /// </summary>
        protected override async Task OnInitializeAsync()
        {
            _popup = await _controlFactory.CreateAndInitializeAsync<EndReSpinsPopup>(_stageHolder.CurrentStage.StageCancellationToken, PopupId);
            // Only the win and the count reach the popup; the DTO's WinType is not passed on.
            _popup.SetData(_data.WinAmount, _data.TotalReSpins);
            _popup.OnOpened += OnPopupOpened;
        }

        /// <summary>
        /// The same sequence as the start popup's, with its own catch of OperationCanceledException
        /// because no base class catches it here.
        /// </summary>
        private async void OnPopupOpened()
        {
            // Read once so the show, idle and hide share one stage token.
            var token = _stageHolder.CurrentStage.StageCancellationToken;
            try
            {
                await _popup.ShowAsync(token);
                var idle = _popup.IdleAsync(token);
                // Reuses the start controller's list of structures that close by button.
                if (SingleStructureReSpinsStartPopupController.ClosesByButton(_closingStructureType))
                {
                    var pressed = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                    Action onPressed = () => pressed.TrySetResult(true);
                    // The end popup's button event is ButtonPressed, not StartButtonPressed.
                    _popup.ButtonPressed += onPressed;
                    await Task.WhenAny(idle, pressed.Task);
                    _popup.ButtonPressed -= onPressed;
                }
                else
                {
                    await idle;
                }

                await _popup.HideAsync(token);
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                // Closed whether the sequence finished, was cancelled or threw.
                _popup.Close();
            }
        }

        protected override async void OnStart()
        {
            // Completes with Unit.Nothing once the modal call returns.
            await _stageHolder.CurrentStage.Screen.ShowModalPopupV3Async(_popup, _stageHolder.CurrentStage.StageCancellationToken);
            Complete(Unit.Nothing);
        }

        protected override void OnStop()
        {
            // The popup manager calls Stop when its token is cancelled.
            _popup?.Close();
        }

        protected override void OnDispose()
        {
            // There is nothing to release if initialization never made the popup.
            if (_popup == null)
                return;
            _popup.OnOpened -= OnPopupOpened;
            _popup.Dispose();
        }
    }
}
