using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using ZALVETIA.Common.UI.UserInterface.Popups;
using Slots.Common.Scene.Resources;

namespace ZALVETIA.Machines.Shared.Slot.FastSpin.UI
{
    /// <summary>
    /// Asks the player to confirm fast spins (an invented path): closed with true by its confirm button, with false
    /// by its cancel button.
    /// </summary>
    [SceneResource("slot/popups/fast_spin_confirmation/scene.object")]
    public class FastSpinConfirmationPopup : PopupV3Layout<bool>
    {
        private ButtonNode _confirmButton;
        private ButtonNode _cancelButton;

        public FastSpinConfirmationPopup(ContainerNode node) : base(node)
        {
        }

        protected override void InitializeComponents()
        {
            _confirmButton = _sceneObject.FindById<ButtonNode>("confirm_button");
            _cancelButton = _sceneObject.FindById<ButtonNode>("cancel_button");
            if (_confirmButton != null)
                _confirmButton.Clicked += () => Close(true);
            if (_cancelButton != null)
                _cancelButton.Clicked += () => Close(false);
        }
    }
}
