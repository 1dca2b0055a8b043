using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines.Slot.SlotEventSenders;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.Footer
{
    /// <summary>
    /// The footer's events of the machine's spins without the win's: its footer worker shows each spin's win and
    /// credits the free spins' and wheel's wins itself (Slot421UpdateFooterWorker), so the win is not told twice.
    /// </summary>
    public class Slot421FooterEventSenderComponent : FooterEventSenderComponent
    {
        protected override void SendWinMessage(SpinResponse current, SpinResponse previous)
        {
        }
    }
}
