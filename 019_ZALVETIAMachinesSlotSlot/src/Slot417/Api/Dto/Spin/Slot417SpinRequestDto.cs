using ZALVETIA.Machines.Shared.Maas.Api.Dto;

namespace ZALVETIA.Machines.Slot.Slot.Slot417.Api.Dto.Spin
{
    /// <summary>
    /// Spin payload; SpinBet is filled from the feature manager when the DTO is built for the
    /// "spin" route.
    /// </summary>
    public class Slot417SpinRequestDto : IGuidRequestDto
    {
        public long SpinBet { get; set; }
        public string RequestGuid { get; set; }
    }
}
