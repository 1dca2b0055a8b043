using ZALVETIA.Machines.Slot.Slot.Slot383.FastStop;

namespace ZALVETIA.Machines.Shared.Slot.Footer.FastStop
{
    /// <summary>
    /// Whether the player pressed stop in the current spin: set as the stop is cut short, cleared as the next spin begins
    /// (424's stop worker and spin listener).
    /// </summary>
    public class DefaultSlotStopPressedProvider : ISlotStopPressedProvider
    {
        public bool HasStopPressed { get; set; }
    }
}
