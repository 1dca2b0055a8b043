using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot336.Api.Dto.StartGame
{
    /// <summary>
    /// The jackpots of a MAAS start-game answer: each jackpot's id and its multiplier of the bet.
    /// </summary>
    public class Slot336MaasJackpots
    {
        public List<Slot336MaasJackpotInfo> JackpotsInfo { get; set; }
    }
}
