/*
 * Decides whether a bet change needs confirmation from the change-bet popup before it runs.
 * ProcessChangeBet runs the action at once when there are no bugs or the popup was already shown
 * this spin. Otherwise it shows the popup; on confirmation it records that the popup was shown and
 * runs the action, and when the player declines during auto spins it sends an auto-spin End
 * message. The flag is public and is cleared through ResetPopupUprise.
 */
using System.Threading.Tasks;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.Events.AutoSpinEvents;
using ZALVETIA.Machines.Slot.Slot.Slot182.Popups;
using ZALVETIA.Machines.Slot.SlotCommon;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common;

namespace ZALVETIA.Machines.Slot.Slot.Slot182.ChangeBet
{
    internal class Slot182ChangeBetHelper
    {
        public bool PopupWasShowedInCurrentSpin;
        private readonly MachineEnvironment _machineEnvironment;

        public Slot182ChangeBetHelper(MachineEnvironment machineEnvironment, GameStateMachine<SpinResponse> gameStateMachine)
        {
            _machineEnvironment = machineEnvironment;
        }
        public void ProcessChangeBet(System.Action action, int bugsAmount)
        {
            if (bugsAmount == 0 || PopupWasShowedInCurrentSpin)
            {
                action();
                return;
            }

            ProcessChangeBetAsync(action);
        }

        /// <summary>
        /// Because this is async void, ProcessChangeBet returns before the popup answers, and the
        /// action runs later, only on confirmation.
        /// </summary>
        private async void ProcessChangeBetAsync(System.Action action)
        {
            if (await CanChangeBetAsync())
            {
                SetPopupUprise();
                action();
            }
            else if(_machineEnvironment.Footer.IsAutoSpins)
            {
                var autoSpin = new End(0);
                _machineEnvironment.EventAggregator.SendMessage(autoSpin);
            }
        }

        public void ResetPopupUprise()
        {
            PopupWasShowedInCurrentSpin = false;
        }

        public void SetPopupUprise()
        {
            PopupWasShowedInCurrentSpin = true;
        }

        private async Task<bool> CanChangeBetAsync()
        {
            // The using block disposes the popup, and with it its button subscriptions, once the
            // answer arrives.
            using (var popup = new Slot182ChangeBetPopup(_machineEnvironment))
            {
                return await popup.ShowAsync();
            }
        }
    }
}
