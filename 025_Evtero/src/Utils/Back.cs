/*
 * Back easing curves that map progress r to a value moving from x0 toward x0+dx, passing beyond
 * the range before they settle.
 */
namespace Evtero.Utils
{
	public static partial class Tweeners
	{
		public static class Back
		{
			public static float EaseIn(float r, float x0, float dx)
			{
				const float s = 1.70158f;
				return dx * r * r * ((s + 1.0f) * r - s) + x0;
			}

			public static float EaseOut(float r, float x0, float dx)
			{
				const float s = 1.70158f;
				r = r - 1.0f; return dx * (r * r * ((s + 1.0f) * r + s) + 1.0f) + x0;
			}

			public static float EaseInOut(float r, float x0, float dx)
			{
				float s = 1.70158f;

				r *= 2.0f;
				
				if (r < 1.0)
				{
					// s is multiplied by 1.525 inside the expression before s is read again, so
					// both uses see the scaled value; at r=1 this half yields x0+dx/2.
					return dx / 2.0f * (r * r * (((s *= (1.525f)) + 1.0f) * r - s)) + x0;
				}

				const float _s = 1.70158f;
                r = r - 2.0f; s = _s * (1.525f); return dx / 2.0f * (r * r * ((s + 1.0f) * r + s) + 2.0f) + x0;
            }
		}
	}
}
