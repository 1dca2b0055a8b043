/*
 * Wraps respin rewards won, as sent in spin and free-spin responses.
 */
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.Api.Dto.ReSpin
{
    public class Slot451RespinsWonDto
    {
        public List<Slot451ReSpinsReward> Rewards { get; set; }
    }
}
