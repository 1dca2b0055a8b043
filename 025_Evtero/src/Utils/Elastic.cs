/*
 * Elastic easing curves: a sine wave of period p whose amplitude grows or decays as a power of
 * two, scaled by dx and offset by x0, with matching unit-interval versions. Every function returns
 * the exact end value when r is exactly 0 or 1, because the formula alone leaves a small sine
 * residue at those points.
 */
using System;

namespace Evtero.Utils
{
	public static partial class Tweeners
	{
		public static class Elastic
		{
			// Elastic.EaseIn (Exponentially decaying sine wave)
			public static float EaseIn(float r, float x0, float dx, float p = 0.3f)
			{
				if (r == 0.0f)
				{
					return x0;
				}
				else if (r == 1.0f)
				{
					return dx + x0;
				}

				// s = p/4 shifts the sine so that at r=1 (shifted to 0) sin(−s·2π/p) = sin(−π/2) =
				// −1, which gives −(dx·1·−1) + x0 = x0 + dx.
				float _dx = dx, s = p / 4.0f;
				const double base10=2.0;
				const float exponential=10.0f;
				r = r - 1.0f; return -(_dx * (float)Math.Pow(base10, exponential * r) * (float)Math.Sin((r - s) * (2.0 * Math.PI) / p)) + x0;
			}

			// Elastic.EaseOut
			public static float EaseOut(float r, float x0, float dx, float p = 0.3f)
			{
				if (r == 0.0f)
				{
					return x0;
				}
				else if (r == 1.0f)
				{
					return dx + x0;
				}

				float _dx = dx, s = p / 4.0f;
				// At r=0 the power factor is 1 and sin(−π/2) = −1, so dx·1·−1 + dx = 0; the shift
				// by s makes the curve start at x0.
				return _dx * (float)Math.Pow(2.0, -10.0 * r) * (float)Math.Sin((r - s) * (2.0 * Math.PI) / p) + dx + x0;
			}

			// Elastic.EaseInOut
			public static float EaseInOut(float r, float x0, float dx, float p = 0.45f)
			{
				if (r == 0.0f)
				{
					return x0;
				}
				else if (r == 1.0f)
				{
					return dx + x0;
				}

				float _dx = dx, s = p / 4.0f;
				// Doubling r splits progress into two halves, each an in or out form scaled by
				// 0.5; both halves give x0 + dx/2 where the doubled r is 1.
				r *= 2.0f;

				if (r < 1.0)
				{
					const float base10 =  2.0f;
                    const float exponential = 10.0f;
                    r = r - 1.0f; float v = _dx * (float)Math.Pow(base10, exponential * r); return -0.5f * (v * (float)Math.Sin((r - s) * (2.0 * Math.PI) / p)) + x0;
				}
				else
				{
					const float base10 =  2.0f;
                    const float exponential = -10.0f;
                    r = r - 1.0f; float v = _dx * (float)Math.Pow(base10, exponential * r); return v * (float)Math.Sin((r - s) * (2.0 * Math.PI) / p) * 0.5f + dx + x0;
				}
			}

			// Elastic.EaseIn on [0; 1]
			public static float EaseInOnUnitInterval(float r, float p = 0.3f)
			{
				// The same curves without x0 and dx, equal to the general forms with x0 = 0 and dx
				// = 1.
				if (r == 0.0f)
				{
					return 0.0f;
				}
				else if (r == 1.0f)
				{
					return 1.0f;
				}

				float s = p / 4.0f;
				r = r - 1.0f; return -((float)Math.Pow(2.0, 10.0f * r) * (float)Math.Sin((r - s) * (2.0 * Math.PI) / p));
			}

			// Elastic.EaseOut on [0; 1]
			public static float EaseOutOnUnitInterval(float r, float p = 0.3f)
			{
				if (r == 0.0f)
				{
					return 0.0f;
				}
				else if (r == 1.0f)
				{
					return 1.0f;
				}

				float s = p / 4.0f;
				return (float)Math.Pow(2.0, -10.0f * r) * (float)Math.Sin((r - s) * (2.0 * Math.PI) / p) + 1.0f;
			}

			// Elastic.EaseInOut on [0; 1]
			public static float EaseInOutOnUnitInterval(float r, float p = 0.45f)
			{
				if (r == 0.0f)
				{
					return 0.0f;
				}
				else if (r == 1.0f)
				{
					return 1.0f;
				}

				float s = p / 4.0f;
				r *= 2.0f;

				if (r < 1.0f)
				{
					r = r - 1.0f; float v = (float)Math.Pow(2.0, 10.0f * r); return -0.5f * (v * (float)Math.Sin((r - s) * (2.0 * Math.PI) / p));
				}
				else
				{
					r = r - 1.0f; float v = (float)Math.Pow(2.0, -10.0f * r); return v * (float)Math.Sin((r - s) * (2.0 * Math.PI) / p) * 0.5f + 1.0f;
				}
			}
		}
	}
}
