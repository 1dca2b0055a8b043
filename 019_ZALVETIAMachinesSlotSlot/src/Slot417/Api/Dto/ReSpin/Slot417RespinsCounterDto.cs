/*
 * Wraps the re-spin counter list sent by the start-game and re-spin replies.
 */
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot417.Api.Dto.ReSpin
{
    public class Slot417RespinsCounterDto
    {
        public List<Slot417CounterInfo> Counters { get; set; }
    }
}
