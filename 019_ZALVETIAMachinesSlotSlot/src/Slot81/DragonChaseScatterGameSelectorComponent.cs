/*
 * Scatter game selector that differs from the base only in creating its popup as a
 * DragonChaseScatterPopup through the UI control factory.
 */
using ZALVETIA.Machines.Shared.Slot.ScatterGameSelector.Popup;
using ZALVETIA.Machines.Shared.Slot.ScatterGameSelector.V3;

namespace ZALVETIA.Machines.Slot.Slot.Slot81
{
    internal class DragonChaseScatterGameSelectorComponent : CompatibleScatterGameSelectorComponent
    {
		protected override ScatterGameSelectorPopup CreateScatterPopup() =>
			MachineEnvironment.SlotUiControlFactory.CreateAndInitialize<DragonChaseScatterPopup>();
    }
}
