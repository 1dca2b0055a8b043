/*
 * List of social jackpot wins returned in the wheel response.
 */
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.Api.Dto.Wheel
{
    public class Slot421SocialJackpotDto
    {
        public List<Slot421SocialJackpot> SocialJackpots { get; set; }
    }
}
