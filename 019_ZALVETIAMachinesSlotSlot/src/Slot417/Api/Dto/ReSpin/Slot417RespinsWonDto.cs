/*
 * Wraps the re-spin rewards reported by the spin and free-spin replies.
 */
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot417.Api.Dto.ReSpin
{
    public class Slot417RespinsWonDto
    {
        public List<Slot417ReSpinsReward> Rewards { get; set; }
    }
}
