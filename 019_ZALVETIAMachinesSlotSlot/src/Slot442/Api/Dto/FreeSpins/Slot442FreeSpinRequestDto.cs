/*
 * Request body that carries only the GUID identifying a free-spin call.
 */
using ZALVETIA.Machines.Shared.Maas.Api.Dto;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.Api.Dto.FreeSpins;

public class Slot442FreeSpinRequestDto : IGuidRequestDto
{
    public string RequestGuid { get; set; }
}
