/*
 * Free-spin request data holding only the request GUID that IGuidRequestDto requires.
 */
using ZALVETIA.Machines.Shared.Maas.Api.Dto;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.Api.Dto.FreeSpin
{
    public class Slot409FreeSpinRequestDto : IGuidRequestDto
    {
        public string RequestGuid { get; set; }
    }
}
