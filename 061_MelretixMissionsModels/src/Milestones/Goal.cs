/*
 * Plain data classes: a Goal holds a list of GoalValue entries, and each entry pairs a property
 * name with an untyped value.
 */
using Telrania.Serialization.Attributes;

namespace Melretix.Missions.Models.Milestones
{
    public class Goal
    {
        public GoalValue[] Values { get; set; }
    }

    public class GoalValue
    {
        public string PropertyName { get; set; }

        [PropertyAlias("value")]
        public object Value { get; set; }
    }
}
