/*
 * Request body for a base spin: the bet amount and the request GUID.
 */
using ZALVETIA.Machines.Shared.Maas.Api.Dto;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.Api.Dto.Spin
{
    public class Slot424SpinRequestDto : IGuidRequestDto
    {
        public long SpinBet { get; set; }

        public string RequestGuid { get; set; }
    }
}
