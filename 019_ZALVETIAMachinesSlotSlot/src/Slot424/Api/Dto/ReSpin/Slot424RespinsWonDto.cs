/*
 * Wraps the respin rewards won, used by spin and free-spin responses.
 */
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.Api.Dto.ReSpin
{
    public class Slot424RespinsWonDto
    {
        public List<Slot424ReSpinsReward> Rewards { get; set; }
    }
}
