/*
 * Declares plain data records for scene actions. ActionResource carries a numeric kind tag, and
 * its subclasses add either one timed value, a start and end pair, or an interpolated pair with
 * curve and easing settings. Values are held as object next to a separate ValueType int, so
 * readers unbox them according to that tag.
 */
using System;

namespace Evtero.Resource.Scene.V3
{
	public class ActionResource
	{
		/// <summary>
		/// Nothing in these classes sets ActionType, so a new instance of any subclass reports 0,
		/// DiscreteAction, until whoever creates it assigns the kind.
		/// </summary>
		public int ActionType;
		public const int DiscreteAction = 0;
		public const int LinearInterpolateAction = 1;
		public const int InterpolateAction = 2;
		public const int SequenceAction = 3;
		public const int ParallelAction = 4;
		public const int EmptyAction = 5;
		public const int TimedAction = 6;
		public const int RepeatAction = 7;
		public const int MethodAction = 8;
		public const int SequenceExAction = 9;
		public const int EventFilterAction = 10;
		public const int SetSpineAnimationAction = 11;
		public const int AddSpineAnimationAction = 12;
		/// <summary>
		/// One past the last kind id (12), so it can serve as the length of a table indexed by
		/// ActionType.
		/// </summary>
		public const int ActionTypesCount = 13;
	}

	public class DiscreteActionResource : ActionResource
	{
		public int ValueType;
		public object Value;
		public int Duration;
	}

	public class LinearInterpolateActionResource : ActionResource
	{
		// InterpolateActionResource's interpolate types under the names the V3 action builder uses.
		public const int INTERPOLATE_TYPE_LINEAR = InterpolateActionResource.InterpolationLinear;
		public const int INTERPOLATE_TYPE_BEZIER = InterpolateActionResource.InterpolationCubicBezier;
		public const int INTERPOLATE_TYPE_SPLINE = InterpolateActionResource.InterpolationCubicBezierWithLinearTime;

		public int ValueType;
		public object StartValue;
		public object EndValue;
		public int Duration;
	}

	/// <summary>
	/// Extends the linear form, so it inherits ValueType, StartValue, EndValue and Duration. It
	/// adds a curve type with its control points, and a time function with float parameters.
	/// </summary>
	public class InterpolateActionResource : LinearInterpolateActionResource
	{
		// interpolate types
		public int InterpolateType;
		public const int InterpolationLinear = 0; // no parameters
		public const int InterpolationCubicBezier = 1; // parameters: 2 control points
		public const int InterpolationCubicBezierWithLinearTime = 2; // parameters: 2 control points
		/// <summary>
		/// Interpolation ids run from 0 to 2 with no gaps, so this count sizes a table indexed by
		/// InterpolateType.
		/// </summary>
		public const int MaxInterpolationFunctions = 3;

		// interpolate parameters
		public object[] ControlPoints;

		// time function types
		public int TimeFunctionType;
		public const int Linear = 0;
		public const int CubicBezier = 1;
		public const int QuadIn = 2;
		public const int QuadOut = 3;
		public const int ParametricQuadIn = 4;
		public const int ParametricQuadOut = 5;
		public const int CubicIn = 6;
		public const int CubicOut = 7;
		public const int ParametricCubicIn = 8;
		public const int ParametricCubicOut = 9;
		public const int QuarticIn = 10;
		public const int QuarticOut = 11;
		public const int ParametricQuarticIn = 12;
		public const int ParametricQuarticOut = 13;
		public const int QuinticIn = 14;
		public const int QuinticOut = 15;
		public const int ParametricQuinticIn = 16;
		public const int ParametricQuinticOut = 17;
		public const int ParametricQuadInOut = 18;
		public const int ParametricQuadOutIn = 19;
		public const int ParametricCubicInOut = 20;
		public const int ParametricCubicOutIn = 21;
		public const int ParametricQuarticInOut = 22;
		public const int ParametricQuarticOutIn = 23;
		public const int ParametricQuinticInOut = 24;
		public const int ParametricQuinticOutIn = 25;
		/// <summary>
		/// Time function ids run from 0 to 25 with no gaps, so this count of 26 fits a table
		/// indexed by TimeFunctionType.
		/// </summary>
		public const int MaxTimeFunctions = 26;

		// time function parameters
		public float[] TimeFunctionParameters;
	}
}
