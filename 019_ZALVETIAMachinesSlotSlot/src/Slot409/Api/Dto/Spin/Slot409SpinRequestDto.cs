/*
 * Spin request data: a long bet amount plus the request GUID that IGuidRequestDto requires.
 */
using ZALVETIA.Machines.Shared.Maas.Api.Dto;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.Api.Dto.Spin
{
    public class Slot409SpinRequestDto : IGuidRequestDto
    {
        public long SpinBet { get; set; }
        public string RequestGuid { get; set; }
    }
}
