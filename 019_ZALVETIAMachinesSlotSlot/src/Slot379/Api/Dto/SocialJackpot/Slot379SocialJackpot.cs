namespace ZALVETIA.Machines.Slot.Slot.Slot379.Api.Dto.SocialJackpot
{
    /// <summary>
    /// One social jackpot won: its id and the coins it pays.
    /// </summary>
    public class Slot379SocialJackpot
    {
        public string JackpotId { get; set; }

        public long JackpotWin { get; set; }
    }
}
