/*
 * Pairs a credit-upgrade position string with the list of icon value upgrades listed for it.
 */
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.Api.Dto.ReSpin;

public class Slot442CreditUpgradeCheckpointDto 
{
	public string CreditUpgradePosition { get; set; }
	public List<Slot442IconValueDto> Upgrades { get; set; }
}
