/*
 * Message types for this slot; SlotStarted carries no data, so only its type matters to handlers.
 */
using ZALVETIA.Machines.Shared.Popups;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.Events
{
    public class Slot421Events
    {
        public class SlotStarted
        {
            
        }
    }
}
