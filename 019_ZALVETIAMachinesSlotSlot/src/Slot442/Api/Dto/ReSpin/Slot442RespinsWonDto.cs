/*
 * Wraps the list of re-spin rewards won, as carried by a spin result.
 */
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.Api.Dto.ReSpin;


public class Slot442RespinsWonDto
{
	public List<Slot442ReSpinsReward> Rewards { get; set; }
}
