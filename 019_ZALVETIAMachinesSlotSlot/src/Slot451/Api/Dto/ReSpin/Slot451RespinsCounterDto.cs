/*
 * Wraps the list of respin counters sent in respin and start-game responses.
 */
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.Api.Dto.ReSpin
{
    public class Slot451RespinsCounterDto
    {
        public List<Slot451CounterInfo> Counters { get; set; }
    }
}
