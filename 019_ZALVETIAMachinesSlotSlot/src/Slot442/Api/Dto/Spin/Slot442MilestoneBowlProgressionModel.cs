/*
 * Milestone progression entry that also records which bowl color it belongs to.
 */
using ZALVETIA.Machines.Slot.Slot.Slot442.Progression;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.Api.Dto.Spin;

public class Slot442MilestoneBowlProgressionModel : Slot442MilestoneProgressionModel
{
    public Slot442BowlColor Color { get; set; }
}
