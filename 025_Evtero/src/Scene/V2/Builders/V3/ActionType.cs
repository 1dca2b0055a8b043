using Evtero.Resource.Scene.V3;

namespace Evtero.Scene.V2.Builders.V3
{
	/// <summary>
	/// The action kinds the profiling description in SceneBuilder tells apart, as the ActionResource
	/// type ids they stand for. Kinds with no entry here fall to that scan's default case.
	/// </summary>
	internal static class ActionType
	{
		/// <summary>A value set at once on a property.</summary>
		public const int AbstractProperty = ActionResource.DiscreteAction;
		/// <summary>A curve-driven change of a field.</summary>
		public const int Field = ActionResource.InterpolateAction;
		/// <summary>A straight change from a start value to an end value.</summary>
		public const int Interval = ActionResource.LinearInterpolateAction;
		public const int Loop = ActionResource.RepeatAction;
		public const int Method = ActionResource.MethodAction;
		public const int Sequence = ActionResource.SequenceAction;
		public const int Parallel = ActionResource.ParallelAction;
	}
}
