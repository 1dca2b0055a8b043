using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot455.Api.Dto.ReSpin
{
    /// <summary>
    /// The running re-spins: a counter for each re-spins' mode.
    /// </summary>
    public class Slot455RespinsCounterDto
    {
        public List<Slot455CounterInfo> Counters { get; set; }
    }
}
