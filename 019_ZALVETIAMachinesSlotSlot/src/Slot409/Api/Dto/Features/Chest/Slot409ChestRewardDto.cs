/*
 * One chest reward: its chest type, grid id and long reward amount.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot409.Api.Dto.Features.Chest
{
    public class Slot409ChestRewardDto
    {
        public string ChestType { get; set; }
        public long Reward { get; set; }
        public string GridId { get; set; }
    }
}
