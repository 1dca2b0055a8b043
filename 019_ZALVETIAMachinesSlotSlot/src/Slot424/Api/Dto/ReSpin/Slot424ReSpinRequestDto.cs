using ZALVETIA.Machines.Shared.Maas.Api.Dto;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.Api.Dto.ReSpin
{
    /// <summary>
    /// Request body for a respin, holding only the request GUID.
    /// </summary>
    public class Slot424ReSpinRequestDto : IGuidRequestDto
    {
        public string RequestGuid { get; set; }
    }
}
