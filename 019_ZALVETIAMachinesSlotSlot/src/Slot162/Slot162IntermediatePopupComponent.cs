/*
 * Shows an intermediate popup for each Slot162IntermediatePopupEvent, centred on its
 * "popup_bounds" area. After the popup closes, it credits the event amount to the user balance and
 * releases the event's awaiter. The popup is disposed when the handler ends.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot162
{
    using ZALVETIA.Machines.Shared.Slot.Components.PopupsComponents.InnerJackpot;
    using ZALVETIA.Machines.Slot.Components;
    using ZALVETIA.Machines.Slot.Components.PopupsComponents;
    using ZALVETIA.Machines.Slot.Events;
    using static ZALVETIA.Machines.Slot.Events.SlotEvents;
    using ZALVETIA.Machines.Slot.SlotCommon.Slot162;
    using Evtero.Components;
    using Evtero.Scene.V2;
    using Slots.Common;

    internal class Slot162IntermediatePopupComponent : ListenerSlotComponent,
        IListener<Slot162IntermediatePopupEvent>
    {
        private SlotPopupController _slotPopupController;

        public override void Initialize()
        {
            base.Initialize();
            _slotPopupController = new SlotPopupController(MachineEnvironment.EventAggregator);
        }

        public async void Handle(Slot162IntermediatePopupEvent message)
        {
            using (var popup = new Slot162IntermediatePopup(MachineEnvironment, message.Path, message.State, message.Multiplier))
            {
                popup.Init(message.Amount);
                MachineEnvironment.SlotsGame.DeviceScreen.CenterByBounds(MachineEnvironment.SlotsGame.ScreenManager.Projection, popup.SceneObject as SceneObject, "popup_bounds");
                // The balance update and the awaiter release happen only after ShowAsync
                // completes, so whoever waits on the awaiter resumes after the popup is gone.
                await _slotPopupController.ShowAsync(popup);

                MachineEnvironment.EventAggregator.SendMessage(new UpdateUserBalance(message.Amount, 0d));
                message.Awaiter.Release();
            }
        }
    }
}
