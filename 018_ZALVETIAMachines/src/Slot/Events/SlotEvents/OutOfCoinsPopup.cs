using ReelsEngine;

namespace ZALVETIA.Machines.Slot.Events
{
    public static partial class SlotEvents
    {
        /// <summary>The player lacks the coins for a bet: the host shows its out-of-coins popup and releases the awaiter when it closes.</summary>
        public class OutOfCoinsPopup
        {
            public OutOfCoinsPopup(Awaiter awaiter)
            {
                Awaiter = awaiter;
            }

            public Awaiter Awaiter { get; }
        }
    }
}
