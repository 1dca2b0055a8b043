using ZALVETIA.Machines.Shared.Maas.Api.Dto;

namespace ZALVETIA.Machines.Slot.Slot.Slot455.Api.Dto.Spin;

/// <summary>
/// A spin's request: its bet and the GUID its answer is matched by.
/// </summary>
public class Slot455SpinRequestDto : IGuidRequestDto
{
    public long SpinBet { get; set; }

    public string RequestGuid { get; set; }
}
