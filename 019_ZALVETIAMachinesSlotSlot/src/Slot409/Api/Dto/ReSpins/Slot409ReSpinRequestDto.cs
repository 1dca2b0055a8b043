using ZALVETIA.Machines.Shared.Maas.Api.Dto;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.Api.Dto.ReSpins
{
    /// <summary>
    /// A respin request carries only the guid.
    /// </summary>
    public class Slot409ReSpinRequestDto : IGuidRequestDto
    {
        public string RequestGuid { get; set; }
    }
}
