/*
 * Pairs a numeric icon value with the position string it belongs to.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot442.Api.Dto.ReSpin;

public class Slot442IconValueDto
{
	public double Value { get; set; }
	public string Position { get; set; }
}
