/*
 * Wraps the list of re-spin counters sent with re-spin and start-game results.
 */
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.Api.Dto.ReSpin;

public class Slot442RespinsCounterDto
{
	public List<Slot442CounterInfo> Counters { get; set; }
}
