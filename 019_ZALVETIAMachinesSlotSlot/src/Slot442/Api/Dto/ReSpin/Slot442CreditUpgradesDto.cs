/*
 * Wraps the list of credit-upgrade checkpoints sent with a re-spin result.
 */
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.Api.Dto.ReSpin;

public class Slot442CreditUpgradesDto
{
	public List<Slot442CreditUpgradeCheckpointDto> CreditUpgradeCheckpoints { get; set; }
}
