/*
 * One re-spin reward, made of a mode id and the amount won for it.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot442.Api.Dto.ReSpin;

public class Slot442ReSpinsReward
{
	public int ModeId { get; set; }
	public int Amount { get; set; }
}
