using ZALVETIA.Machines.Shared.Maas.Api.Dto;

namespace ZALVETIA.Machines.Slot.Slot.Slot417.Api.Dto.ReSpin
{
    /// <summary>
    /// Re-spin payload; only the GUID, assigned automatically for the "reSpin" route.
    /// </summary>
    public class Slot417ReSpinRequestDto : IGuidRequestDto
    {
        public string RequestGuid { get; set; }
    }
}
