/*
 * Progress toward milestones: current id, delta and total, plus flags for a reward, a newly
 * reached milestone and the last milestone reached.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot442.Api.Dto.Spin;

public class Slot442MilestoneProgressionModel
{
    public int CurrentMilestoneId { get; set; }
    public int Delta { get; set; }
    public int Total { get; set; }
    public bool Reward { get; set; }
    public bool NewMilestoneReached { get; set; }
    public bool LastMilestoneReached { get; set; }
}
