/*
 * Chest state carried by the start, spin, free-spin and re-spin responses: reward entries plus two
 * collected-chest lists, each chest holding a position, type and reward.
 */
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.Api.Dto.Features.Chest
{
    public class Slot409ChestRewardsDto
    {
        public List<Slot409ChestRewardDto> Rewards { get; set; }
        public List<Slot409CollectedChestDto> CollectedChests { get; set; }
        public List<Slot409CollectedChestDto> CollectedChestsOnSpin { get; set; }
    }
    
    public class Slot409CollectedChestDto
    {
        public string Position { get; set; }
        public string ChestType { get; set; }
        public long Reward { get; set; }
    }
}
