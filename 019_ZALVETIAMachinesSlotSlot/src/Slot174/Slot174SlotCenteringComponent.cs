/*
 * Centers the regular slot on the loaded game scene, using the node named regular_slot_bounds.
 */
using Evtero.Components;
using ZALVETIA.Machines.Slot.Slot.Slot153;

namespace ZALVETIA.Machines.Slot.Slot.Slot174
{
    internal class Slot174SlotCenteringComponent : Slot153SlotCenteringComponent
    {
        public override void OnGameSceneLoaded(GameComponent scene)
        {
            CenterRegularSlot(scene, "regular_slot_bounds");
        }
    }
}
