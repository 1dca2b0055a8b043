using ZALVETIA.Machines.Shared.Maas.Api.Dto;

namespace ZALVETIA.Machines.Slot.Slot.Slot369.Api.Configurations
{
    /// <summary>A route's request: the bet (spins only) and the request's guid.</summary>
    public class Slot369SpinRequestDto : IGuidRequestDto
    {
        public long SpinBet { get; set; }

        public string RequestGuid { get; set; }
    }
}
