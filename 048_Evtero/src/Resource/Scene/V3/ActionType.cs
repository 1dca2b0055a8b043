namespace Evtero.Resource.Scene.V3
{
	/// <summary>
	/// ActionResource's action type ids under the names the V2 scene builder of V3 data uses: a
	/// property action sets a value at once, a field action runs two values, an interval action
	/// interpolates along a curve, a loop repeats its child.
	/// </summary>
	public static class ActionType
	{
		public const int AbstractProperty = ActionResource.DiscreteAction;
		public const int Field = ActionResource.LinearInterpolateAction;
		public const int Interval = ActionResource.InterpolateAction;
		public const int Sequence = ActionResource.SequenceAction;
		public const int Parallel = ActionResource.ParallelAction;
		public const int Loop = ActionResource.RepeatAction;
		public const int Method = ActionResource.MethodAction;
	}
}
