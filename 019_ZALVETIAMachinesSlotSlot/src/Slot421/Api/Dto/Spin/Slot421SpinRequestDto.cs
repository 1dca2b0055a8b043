/*
 * Request DTO for the spin route; the route lambda passes its long SpinBet and its RequestGuid to
 * the service.
 */
using ZALVETIA.Machines.Shared.Maas.Api.Dto;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.Api.Dto.Spin
{
    public class Slot421SpinRequestDto: IGuidRequestDto
    {
        public long SpinBet { get; set; }
        public string RequestGuid { get; set; }
    }
}
