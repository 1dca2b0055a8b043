/*
 * Server answer wrapping one milestone; DtoMapping.ToMilestoneInfo unwraps it.
 */
using Melretix.Missions.Models.Milestones;

namespace Melretix.Missions.Dtos.Milestones
{
    internal class MilestoneWrapperDto
    {
        public MilestoneInfo milestone;
    }
}
