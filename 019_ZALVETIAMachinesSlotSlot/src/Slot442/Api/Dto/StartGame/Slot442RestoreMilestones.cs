/*
 * Milestone state for a start-game restore. Both bowl progressions start as non-null instances
 * with their color set, and the free-spin progression starts null. An assigned replacement carries
 * its own Color, not the default.
 */
using ZALVETIA.Machines.Slot.Slot.Slot442.Api.Dto.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot442.Progression;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.Api.Dto.StartGame;

public class Slot442RestoreMilestones
{
	public Slot442MilestoneProgressionModel FreeSpinsProgression { get; set; }
	public Slot442MilestoneBowlProgressionModel OrangeBowlProgression { get; set; } = new Slot442MilestoneBowlProgressionModel
	{
		Color = Slot442BowlColor.Orange,
	};
	public Slot442MilestoneBowlProgressionModel GreenBowlProgression { get; set; } = new Slot442MilestoneBowlProgressionModel
	{
		Color = Slot442BowlColor.Green,
	};
}
