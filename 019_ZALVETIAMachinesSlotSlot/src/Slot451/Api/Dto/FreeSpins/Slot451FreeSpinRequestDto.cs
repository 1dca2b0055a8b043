/*
 * Free spin request carrying only the GUID that IGuidRequestDto requires.
 */
using ZALVETIA.Machines.Shared.Maas.Api.Dto;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.Api.Dto.FreeSpins
{
    public class Slot451FreeSpinRequestDto : IGuidRequestDto
    {
        public string RequestGuid { get; set; }
    }
}
