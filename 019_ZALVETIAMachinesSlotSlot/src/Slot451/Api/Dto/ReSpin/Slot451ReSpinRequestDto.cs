/*
 * Respin request carrying only the GUID that IGuidRequestDto requires.
 */
using ZALVETIA.Machines.Shared.Maas.Api.Dto;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.Api.Dto.ReSpin
{
    public class Slot451ReSpinRequestDto : IGuidRequestDto
    {
        public string RequestGuid { get; set; }
    }
}
