/*
 * Wraps a single double value, which stays zero until set.
 */
namespace Melretix.Missions.Models.Milestones
{
    public class Progress
    {
        public double Value { get; set; }
    }
}
