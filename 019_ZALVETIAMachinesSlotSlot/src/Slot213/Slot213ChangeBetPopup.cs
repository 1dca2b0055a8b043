/*
 * Shows a change-bet info popup loaded from a fixed V3 scene path, with an extra cancel button
 * that finishes the popup's show task with false. The button is looked up and subscribed after
 * base construction and unsubscribed on dispose.
 */
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Slot.Components.PopupsComponents.InfoPopup.V2;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.Slot.Slot213;
using Evtero.Scene.V3.Widgets;
using ReelsEngine.V2ToV3Migration;
using Slots.Common.Machines;

namespace ZALVETIA.Machines.Slot.Slot.Slot213
{
    public class Slot213ChangeBetPopup : InfoPopup
    {
        private ButtonNode _cancelButton;

        public Slot213ChangeBetPopup(MachineEnvironment machineEnvironment)
            : base(machineEnvironment, "slot/popups/change_bet/scene.object", ContentSystem.Scenes.SceneVersion.V3)
        {
        }

        public override void PostConstruction()
        {
            base.PostConstruction();
            _cancelButton = SceneObject.FindById<ButtonNode>("cancel_button");
            _cancelButton.SubscribeOnClicked(OnCancelButtonClicked);
        }

        private void OnCancelButtonClicked()
        {
            ShowCompletionSource.TrySetResult(false);
        }

        /// <summary>
        /// Relies on PostConstruction having run, since disposing reads the button field that
        /// PostConstruction sets.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _cancelButton.UnsubscribeOnClicked(OnCancelButtonClicked);
            }
            base.Dispose(disposing);
        }
    }
}
