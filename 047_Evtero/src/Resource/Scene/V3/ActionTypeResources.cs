namespace Evtero.Resource.Scene.V3
{
	/// <summary>
	/// ActionResource's action type ids under the names the V3 action builder uses. Its
	/// INTERPOLATE_ACTION is the plain two-value interpolation (LinearInterpolateActionResource)
	/// and LINEAR_INTERPOLATE_ACTION the one with curve and time function
	/// (InterpolateActionResource), as the builder's table pairs them; HIT_TESTER_ACTION is the
	/// event filter action.
	/// </summary>
	public static class ActionTypeResources
	{
		public const int DISCRETE_ACTION = ActionResource.DiscreteAction;
		public const int INTERPOLATE_ACTION = ActionResource.LinearInterpolateAction;
		public const int LINEAR_INTERPOLATE_ACTION = ActionResource.InterpolateAction;
		public const int SEQUENCE_ACTION = ActionResource.SequenceAction;
		public const int PARALLEL_ACTION = ActionResource.ParallelAction;
		public const int EMPTY_ACTION = ActionResource.EmptyAction;
		public const int TIMED_ACTION = ActionResource.TimedAction;
		public const int REPEAT_ACTION = ActionResource.RepeatAction;
		public const int METHOD_ACTION = ActionResource.MethodAction;
		public const int SEQUENCE_ACTION_EX = ActionResource.SequenceExAction;
		public const int HIT_TESTER_ACTION = ActionResource.EventFilterAction;
		public const int COUNT = ActionResource.ActionTypesCount;
	}
}
