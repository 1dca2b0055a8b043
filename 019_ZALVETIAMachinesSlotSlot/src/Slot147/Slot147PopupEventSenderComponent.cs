using ZALVETIA.Machines.Slot.SlotEventSenders;

namespace ZALVETIA.Machines.Slot.Slot.Slot147
{
    /// <summary>
    /// The free spins' start and end popups' messages of the machines built on 147 (213's), as the framework's sender sends them.
    /// </summary>
    internal class Slot147PopupEventSenderComponent : PopupEventSenderComponent
    {
    }
}
