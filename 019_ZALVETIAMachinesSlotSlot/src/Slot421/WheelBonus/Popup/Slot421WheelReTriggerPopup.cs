/*
 * Re-trigger popup loaded from a fixed resource path, with no behaviour beyond the base popup.
 */
using Evtero.Scene.V3;
using Slots.Common.Scene.Resources.Slot;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.WheelBonus.Popup;

[SlotResource("slot/popups/bonus_wheel/retriggerJpPopup.object")]
public class Slot421WheelReTriggerPopup : Slot421WheelBasePopup
{
    public Slot421WheelReTriggerPopup(ContainerNode node) : base(node)
    {
    }
}
