/*
 * One social jackpot win: a string id and a long win amount.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot421.Api.Dto.Wheel
{
    public class Slot421SocialJackpot
    {
        public string JackpotId { get; set; }
        public long JackpotWin { get; set; }
    }
}
