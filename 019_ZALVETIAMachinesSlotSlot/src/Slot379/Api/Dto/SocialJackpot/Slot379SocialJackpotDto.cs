using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot379.Api.Dto.SocialJackpot
{
    /// <summary>
    /// The social jackpots a MAAS re-spin answer awards.
    /// </summary>
    public class Slot379SocialJackpotDto
    {
        public List<Slot379SocialJackpot> SocialJackpots { get; set; }
    }
}
