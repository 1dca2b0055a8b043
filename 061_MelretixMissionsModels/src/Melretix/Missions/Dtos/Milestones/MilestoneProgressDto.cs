/*
 * Milestone progress answer holding tasks; DtoMapping copies them into a MilestoneProgress.
 */
using Melretix.Missions.Models.Milestones;

namespace Melretix.Missions.Dtos.Milestones
{
    internal class MilestoneProgressDto
    {
        public TaskInfo[] tasks;
    }
}
