/*
 * Request DTO for the freeSpin route; the route lambda reads only its RequestGuid.
 */
using ZALVETIA.Machines.Shared.Maas.Api.Dto;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.Api.Dto.FreeSpins
{
    public class Slot421FreeSpinRequestDto: IGuidRequestDto
    {
        public string RequestGuid { get; set; }
    }
}
