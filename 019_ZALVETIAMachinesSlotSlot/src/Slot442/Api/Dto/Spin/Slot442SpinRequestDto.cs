/*
 * Spin request body holding the bet amount and the request GUID.
 */
using ZALVETIA.Machines.Shared.Maas.Api.Dto;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.Api.Dto.Spin;

	public class Slot442SpinRequestDto :IGuidRequestDto
	{
		public long SpinBet { get; set; }
		public string RequestGuid { get; set; }
	}
