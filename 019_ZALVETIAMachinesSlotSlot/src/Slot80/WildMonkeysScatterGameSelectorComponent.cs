/*
 * Shows this slot's scatter choice popup. It creates WildMonkeysScatterPopup through the UI
 * control factory, initializes it with the pending scatter request and button names "item_0",
 * "item_1" and so on, and leaves the popup scene at its own size.
 */
using ZALVETIA.Machines.Shared.Slot.ScatterGameSelector.Popup.Abstract;
using ZALVETIA.Machines.Shared.Slot.ScatterGameSelector.V2;
using ZALVETIA.Machines.Slot.ScatterGameSelector;

namespace ZALVETIA.Machines.Slot.Slot.Slot80
{
    class WildMonkeysScatterGameSelectorComponent : CompatibleScatterGameSelectorComponent
    {
        protected override IScatterPopup CreateScatterPopup()
        {
            var dto = new ScatterPopupConfigurationDto()
            {
                ButtonNamePattern = "item_{0}",
            };

            var popup = MachineEnvironment.SlotUiControlFactory
                .CreateAndInitialize<WildMonkeysScatterPopup>();

            popup.PostInitialize(_scatterGameRequest, dto);
            return popup;
        }

        protected override void CorrectPopupSize(Evtero.Components.GameComponent scene)
        {
            //nop
        }
    }
}
