/*
 * Circular easing curves built from quarter-circle arcs through sqrt(1 − r²), moving from x0
 * toward x0+dx.
 */
using System;

namespace Evtero.Utils
{
	public static partial class Tweeners
	{
		public static class Circ
		{
			// Circ.EaseIn (Circular instead of sinusoidal)
			public static float EaseIn(float r, float x0, float dx)
			{
				// This needs r in [-1, 1]; outside that range the square root's argument is
				// negative and Math.Sqrt returns NaN.
				return -dx * ((float)Math.Sqrt(1.0f - r * r) - 1.0f) + x0;
			}

			// Circ.EaseOut
			public static float EaseOut(float r, float x0, float dx)
			{
				r -= 1.0f; return dx * (float)Math.Sqrt(1.0f - r * r) + x0;
			}

			// Circ.EaseInOut
			public static float EaseInOut(float r, float x0, float dx)
			{
				r *= 2.0f;

				if (r < 1.0f)
				{
					return -dx / 2.0f * ((float)Math.Sqrt(1.0f - r * r) - 1.0f) + x0;
				}
				else
				{
					r -= 2.0f; return dx / 2.0f * ((float)Math.Sqrt(1.0f - r * r) + 1.0f) + x0;
				}
			}
		}
	}
}
