using Slots.Common.Network.ApiRequests;

namespace ZALVETIA.Machines.Slot.Events
{
    public static partial class SlotEvents
    {
        /// <summary>A test build asks the next spin to be made with this cheat.</summary>
        public class CheatEvent
        {
            public CheatEvent(ApiRequest.Cheat cheat)
            {
                Cheat = cheat;
            }

            public ApiRequest.Cheat Cheat { get; }
        }
    }
}
