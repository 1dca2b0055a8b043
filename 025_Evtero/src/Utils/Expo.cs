/*
 * Exponential easing curves built from powers of two in r, moving from x0 toward x0+dx.
 */
using System;

namespace Evtero.Utils
{
	public static partial class Tweeners
	{
		public static class Expo
		{
			// Expo.EaseIn
			public static float EaseIn(float r, float x0, float dx)
			{
				// r=0 is special-cased because 2^(10·(0−1)) = 2^-10 ≈ 0.001, which would leave the
				// curve slightly above x0.
				if (r == 0.0f)
				{
					return x0;
				}
				else
				{
					return dx * (float)Math.Pow(2.0, 10.0f * (r - 1.0f)) + x0;
				}
			}

			// Expo.EaseOut
			public static float EaseOut(float r, float x0, float dx)
			{
				// For the same reason, r=1 would otherwise give dx·(1 − 2^-10), just short of the
				// end.
				if (r == 1.0f)
				{
					return dx + x0;
				}
				else
				{
					return dx * (1.0f - (float)Math.Pow(2.0, -10.0f * r)) + x0;
				}
			}

			// Expo.EaseInOut (Expo.EaseOut inverted for second half of animation)
			public static float EaseInOut(float r, float x0, float dx)
			{
				if (r == 0.0f)
				{
					return x0;
				}
				else if (r == 1.0f)
				{
					return dx + x0;
				}
				else
				{
					r *= 2.0f;

					if (r < 1.0f)
					{
						return dx / 2.0f * (float)Math.Pow(2.0, 10.0f * (r - 1.0f)) + x0;
					}
					else
					{
						r = r - 1.0f; return dx / 2.0f * (2.0f - (float)Math.Pow(2.0, -10.0f * r)) + x0;
					}
				}
			}
		}
	}
}
