/*
 * Spin request body pairing a long bet amount with the request guid.
 */
using ZALVETIA.Machines.Shared.Maas.Api.Dto;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Api.Dto.Spin
{
    public class Slot450SpinRequestDto : IGuidRequestDto
    {
        public long SpinBet { get; set; }

        public string RequestGuid { get; set; }
    }
}
