/*
 * Reuses Slot144Builder's construction and overrides only the centering step to add
 * SlotCenteringComponentLayout.
 */
using ZALVETIA.Machines.Slot.Components;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    public class Slot201Builder : Slot144Builder
    {
        protected override void BuildSlotCenteringComponent()
        {
            _components.Add(new SlotCenteringComponentLayout());
        }
    }
}
