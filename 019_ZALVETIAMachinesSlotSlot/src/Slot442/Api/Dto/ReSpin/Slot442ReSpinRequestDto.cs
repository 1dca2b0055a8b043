/*
 * Request body that carries only the GUID identifying a re-spin call.
 */
using ZALVETIA.Machines.Shared.Maas.Api.Dto;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.Api.Dto.ReSpin;

public class Slot442ReSpinRequestDto : IGuidRequestDto
{
    public string RequestGuid { get; set; }
}
