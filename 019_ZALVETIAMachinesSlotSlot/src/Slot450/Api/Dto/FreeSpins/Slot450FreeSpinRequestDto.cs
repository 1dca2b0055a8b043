/*
 * Request body carrying only the request guid that IGuidRequestDto requires.
 */
using ZALVETIA.Machines.Shared.Maas.Api.Dto;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Api.Dto.FreeSpins
{
    public class Slot450FreeSpinRequestDto : IGuidRequestDto
    {
        public string RequestGuid { get; set; }
    }
}
