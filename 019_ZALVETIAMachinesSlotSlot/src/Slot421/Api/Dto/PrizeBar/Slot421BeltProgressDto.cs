/*
 * Pairs a bet amount with the current belt position for that bet.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot421.Api.Dto.PrizeBar
{
    public class Slot421BeltProgressDto
    {
        public long Bet { get; set; }
        public int CurrentPosition { get; set; }
    }
}
