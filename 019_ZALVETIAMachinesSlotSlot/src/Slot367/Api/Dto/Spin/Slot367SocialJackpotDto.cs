using System.Linq;
using ZALVETIA.Machines.Slot.Slot.Slot379.Api.Dto.SocialJackpot;

namespace ZALVETIA.Machines.Slot.Slot.Slot367.Api.Dto.Spin
{
    /// <summary>
    /// The social jackpots a re-spin answer awards, read as Slot379's.
    /// </summary>
    public class Slot367SocialJackpotDto : Slot379SocialJackpotDto
    {
        /// <summary>What the awarded social jackpots pay in all (Slot414's re-spins' end reads it).</summary>
        public long JackpotWin => SocialJackpots?.Sum(jackpot => jackpot.JackpotWin) ?? 0;
    }
}
