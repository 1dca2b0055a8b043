/*
 * Describes one task inside a milestone: its identifiers, status, an untyped State and its Goal.
 */
using Melretix.Missions.Models.Missions;

namespace Melretix.Missions.Models.Milestones
{
    public class TaskInfo
    {
        public string RuleId { get; set; }

        public string TaskConfigurationId { get; set; }

        public string TaskId { get; set; }

        public string AssetKey { get; set; }

        public string LaneId { get; set; }

        public string Status { get; set; }
        /// <summary>
        /// Typed as object, so the class imposes no shape and callers must cast or inspect it.
        /// </summary>
        public object State { get; set; }
        public Goal Goal { get; set; }
    }
}
