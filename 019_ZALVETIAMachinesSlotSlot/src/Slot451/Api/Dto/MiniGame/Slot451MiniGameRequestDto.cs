/*
 * Mini-game request holding the choice as a string plus the request GUID.
 */
using ZALVETIA.Machines.Shared.Maas.Api.Dto;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.Api.Dto.MiniGame
{
    public class Slot451MiniGameRequestDto : IGuidRequestDto
    {
        public string choice { get; set; }

        public string RequestGuid { get; set; }
    }
}
