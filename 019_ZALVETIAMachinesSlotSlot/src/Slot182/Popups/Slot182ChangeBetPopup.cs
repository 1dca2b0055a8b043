/*
 * Asks for confirmation of a bet change with a modal popup built on the jackpot popup's scene
 * handling. ShowAsync wires the cancel button, then shows the popup with a zero amount. The back
 * button resolves the result as true and the cancel button as false. Dispose removes the cancel
 * subscription before the base cleanup.
 */
using System.Threading.Tasks;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using Evtero.Scene.V2.Widgets;
using ReelsEngine.V2ToV3Migration;
using IEventAggregator = Slots.Common.IEventAggregator;

namespace ZALVETIA.Machines.Slot.Slot.Slot182.Popups
{
    internal class Slot182ChangeBetPopup : Slot182JackpotPopup
    {
        private const string Scene = "slot/popups/change_bet/scene.object";

        private readonly Button _cancelButton;

        public Slot182ChangeBetPopup(MachineEnvironment machineEnvironment)
            : base(machineEnvironment, Scene)
        {
            _cancelButton = SceneObject.BfSearch<Button>("cancel_button");
        }

        public async Task<bool> ShowAsync()
        {
            Initialize();

            // ShowModalAsync also yields false if the completion source is cancelled.
            return await ShowModalAsync(0);
        }

        protected override void Initialize()
        {
            base.Initialize();

            _cancelButton.Clicked += OnCancelButtonClicked;
        }

        protected override void OnBackButtonClicked()
        {
            ShowCompletionSource.TrySetResult(true);
        }

        private void OnCancelButtonClicked()
        {
            ShowCompletionSource.TrySetResult(false);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _cancelButton.Clicked -= OnCancelButtonClicked;
            }

            base.Dispose(disposing);
        }
    }
}
