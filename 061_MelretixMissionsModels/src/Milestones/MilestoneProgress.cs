/*
 * Carries only a milestone's task list, using the same TaskInfo shape.
 */
namespace Melretix.Missions.Models.Milestones
{
    public class MilestoneProgress
    {
        public TaskInfo[] Tasks { get; set; }
    }
}
