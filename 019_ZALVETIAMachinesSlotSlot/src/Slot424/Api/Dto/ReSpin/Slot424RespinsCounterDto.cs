/*
 * Wraps the respin counter list used by respin and start-game responses.
 */
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.Api.Dto.ReSpin
{
    public class Slot424RespinsCounterDto
    {
        public List<Slot424CounterInfo> Counters { get; set; }
    }
}
