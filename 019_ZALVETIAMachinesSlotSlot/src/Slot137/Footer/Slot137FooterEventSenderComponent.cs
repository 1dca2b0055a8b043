using ZALVETIA.Machines.Slot.SlotEventSenders;

namespace ZALVETIA.Machines.Slot.Slot.Slot137.Footer
{
    /// <summary>
    /// The footer's events of machine 137's re-spins slot (and 197's): the re-spins' win told once, as the reels stop on
    /// the re-spin that leaves none, as the re-spins slots' footer sender tells it.
    /// </summary>
    internal class Slot137FooterEventSenderComponent : RespinFooterEventSenderComponent
    {
    }
}
