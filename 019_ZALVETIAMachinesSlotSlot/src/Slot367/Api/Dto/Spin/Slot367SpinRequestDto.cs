using ZALVETIA.Machines.Shared.Maas.Api.Dto;

namespace ZALVETIA.Machines.Slot.Slot.Slot367.Api.Dto.Spin
{
    /// <summary>A spin's request: its bet (the paid spin's) and its guid.</summary>
    public class Slot367SpinRequestDto : IGuidRequestDto
    {
        public long SpinBet { get; set; }

        public string RequestGuid { get; set; }
    }
}
