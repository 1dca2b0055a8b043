using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot455.Api.Dto.ReSpin
{
    /// <summary>
    /// The re-spins a spin wins.
    /// </summary>
    public class Slot455RespinsWonDto
    {
        public List<Slot455ReSpinsReward> Rewards { get; set; }
    }
}
