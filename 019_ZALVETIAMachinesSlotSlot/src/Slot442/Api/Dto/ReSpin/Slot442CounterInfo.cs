/*
 * One re-spin counter record holding its id, total amount and current amount.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot442.Api.Dto.ReSpin;

public class Slot442CounterInfo
{
	public int Id { get; set; }
	public int TotalAmount { get; set; }
	public int CurrentAmount { get; set; }
}
