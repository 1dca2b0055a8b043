/*
 * Scatter game selector that opens a MagicShowScatterPopup and replaces the base popup
 * configuration with one that has two buttons whose names follow the "item_{0}" pattern.
 */
using ZALVETIA.Machines.Shared.Slot.ScatterGameSelector.Popup;
using ZALVETIA.Machines.Shared.Slot.ScatterGameSelector.V3;
using ZALVETIA.Machines.Slot.ScatterGameSelector;

namespace ZALVETIA.Machines.Slot.Slot.Slot83
{
    internal class MagicShowScatterGameSelectorComponent : CompatibleScatterGameSelectorComponent
    {
        protected override ScatterGameSelectorPopup CreateScatterPopup() =>
            MachineEnvironment.SlotUiControlFactory
                .CreateAndInitialize<MagicShowScatterPopup>();

        protected override ScatterPopupConfigurationDto GetPopupConfiguration() => new ScatterPopupConfigurationDto
        {
            ButtonCount = 2,
            ButtonNamePattern = "item_{0}"
        };
    }
}
