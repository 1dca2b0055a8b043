/*
 * Message carrying a boolean Awaiter, set at construction and exposed as a public field.
 */
using ReelsEngine;

namespace ZALVETIA.Machines.Slot.Slot.Slot164.DominoFeature
{
    internal class DominoPathCompletedEvent
    {
        public Awaiter<bool> Awaiter;

        public DominoPathCompletedEvent(Awaiter<bool> awaiter)
        {
            Awaiter = awaiter;
        }
    }
}
