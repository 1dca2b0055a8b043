/*
 * Request body for a free spin, carrying only the client-supplied request GUID.
 */
using ZALVETIA.Machines.Shared.Maas.Api.Dto;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.Api.Dto.FreeSpins
{
    public class Slot424FreeSpinRequestDto : IGuidRequestDto
    {
        public string RequestGuid { get; set; }
    }
}
