/*
 * Gives the V3 action builder its own names for InterpolateActionResource's time function ids.
 * Each is a compile-time constant set from that class, so an id the builder writes and one the
 * resource holds compare equal.
 */
namespace Evtero.Resource.Scene.V3
{
	/// <summary>
	/// InterpolateActionResource's time function ids under the names the V3 action builder uses;
	/// the _P forms are the parametric ones.
	/// </summary>
	public static class TimeFunctionTypeResources
	{
		public const int LINEAR = InterpolateActionResource.Linear;
		/// <summary>
		/// BEZIER is the builder's name for CubicBezier, the curve-driven function.
		/// </summary>
		public const int BEZIER = InterpolateActionResource.CubicBezier;
		public const int QUAD_EASE_IN = InterpolateActionResource.QuadIn;
		public const int QUAD_EASE_OUT = InterpolateActionResource.QuadOut;
		/// <summary>
		/// The _P forms take the Parametric ids, and the in-out and out-in easings exist only in
		/// these _P forms.
		/// </summary>
		public const int QUAD_EASE_IN_P = InterpolateActionResource.ParametricQuadIn;
		public const int QUAD_EASE_OUT_P = InterpolateActionResource.ParametricQuadOut;
		public const int QUAD_EASE_IN_OUT_P = InterpolateActionResource.ParametricQuadInOut;
		public const int QUAD_EASE_OUT_IN_P = InterpolateActionResource.ParametricQuadOutIn;
		public const int CUBIC_EASE_IN = InterpolateActionResource.CubicIn;
		public const int CUBIC_EASE_OUT = InterpolateActionResource.CubicOut;
		public const int CUBIC_EASE_IN_P = InterpolateActionResource.ParametricCubicIn;
		public const int CUBIC_EASE_OUT_P = InterpolateActionResource.ParametricCubicOut;
		public const int CUBIC_EASE_IN_OUT_P = InterpolateActionResource.ParametricCubicInOut;
		public const int CUBIC_EASE_OUT_IN_P = InterpolateActionResource.ParametricCubicOutIn;
		/// <summary>
		/// QUART maps to the Quartic ids and QUINT below to the Quintic ones, each with the same
		/// six forms as quad and cubic.
		/// </summary>
		public const int QUART_EASE_IN = InterpolateActionResource.QuarticIn;
		public const int QUART_EASE_OUT = InterpolateActionResource.QuarticOut;
		public const int QUART_EASE_IN_P = InterpolateActionResource.ParametricQuarticIn;
		public const int QUART_EASE_OUT_P = InterpolateActionResource.ParametricQuarticOut;
		public const int QUART_EASE_IN_OUT_P = InterpolateActionResource.ParametricQuarticInOut;
		public const int QUART_EASE_OUT_IN_P = InterpolateActionResource.ParametricQuarticOutIn;
		public const int QUINT_EASE_IN = InterpolateActionResource.QuinticIn;
		public const int QUINT_EASE_OUT = InterpolateActionResource.QuinticOut;
		public const int QUINT_EASE_IN_P = InterpolateActionResource.ParametricQuinticIn;
		public const int QUINT_EASE_OUT_P = InterpolateActionResource.ParametricQuinticOut;
		public const int QUINT_EASE_IN_OUT_P = InterpolateActionResource.ParametricQuinticInOut;
		public const int QUINT_EASE_OUT_IN_P = InterpolateActionResource.ParametricQuinticOutIn;
	}
}
