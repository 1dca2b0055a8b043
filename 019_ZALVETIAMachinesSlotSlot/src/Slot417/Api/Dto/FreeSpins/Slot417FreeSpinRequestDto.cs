/*
 * Free-spin request body holding only the GUID that the DTO configuration generates.
 */
using ZALVETIA.Machines.Shared.Maas.Api.Dto;

namespace ZALVETIA.Machines.Slot.Slot.Slot417.Api.Dto.FreeSpins
{
    public class Slot417FreeSpinRequestDto : IGuidRequestDto
    {
        public string RequestGuid { get; set; }
    }
}
