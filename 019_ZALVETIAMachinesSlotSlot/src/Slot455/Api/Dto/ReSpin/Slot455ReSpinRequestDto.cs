using ZALVETIA.Machines.Shared.Maas.Api.Dto;

namespace ZALVETIA.Machines.Slot.Slot.Slot455.Api.Dto.ReSpin;

/// <summary>
/// A re-spin's request: the GUID alone.
/// </summary>
public class Slot455ReSpinRequestDto : IGuidRequestDto
{
    public string RequestGuid { get; set; }
}
