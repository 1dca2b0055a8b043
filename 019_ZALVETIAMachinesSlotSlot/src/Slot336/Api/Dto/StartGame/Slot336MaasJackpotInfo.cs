namespace ZALVETIA.Machines.Slot.Slot.Slot336.Api.Dto.StartGame
{
    /// <summary>
    /// One jackpot of the start-game answer.
    /// </summary>
    public class Slot336MaasJackpotInfo
    {
        public int JackpotId { get; set; }

        public long Multiplier { get; set; }
    }
}
