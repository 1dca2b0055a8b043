using ZALVETIA.Machines.Shared.Maas.Api.Dto;

namespace ZALVETIA.Machines.Slot.Slot.Slot455.Api.Dto.FreeSpins;

/// <summary>
/// A free spin's request: the GUID alone.
/// </summary>
public class Slot455FreeSpinRequestDto : IGuidRequestDto
{
    public string RequestGuid { get; set; }
}
