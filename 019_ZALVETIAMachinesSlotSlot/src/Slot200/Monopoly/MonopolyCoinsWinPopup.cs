/*
 * Ties the coins win popup scene resource to a MonopolyWinPopup subclass that adds nothing to its
 * base.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot200.Monopoly
{
    using Evtero.Scene.V3;
    using Slots.Common.Scene.Resources.Slot;

    [SlotResource("slot/popups/monopoly/popup_coins.object")]
    public class MonopolyCoinsWinPopup : MonopolyWinPopup
    {
        public MonopolyCoinsWinPopup(ContainerNode node)
            : base(node) { }
    }
}
