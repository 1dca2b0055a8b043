using System;

namespace Evtero.Utils
{
	public static partial class Tweeners
	{
		/// <summary>
		/// Quadratic curves. The OnUnitInterval forms map [0; 1] to [0; 1]. The other forms return
		/// x0 + dx * curve(r), so r = 0 gives x0 and r = 1 gives x0 + dx.
		/// </summary>
		public static class Quad
		{
			public static readonly Func<float, float> EaseInOnUnitIntervalDelegate = EaseInOnUnitInterval;

			public static readonly Func<float, float> EaseOutOnUnitIntervalDelegate = EaseOutOnUnitInterval;

			// Quad.EaseIn (starts slowly, then increases the velocity over time)
			public static float EaseInOnUnitInterval(float r)
			{
				return r * r;
			}

			// Quad.EaseOut (starts fast, then decelerates)
			public static float EaseOutOnUnitInterval(float r)
			{
				// Equals 2r - r², so 0.5 maps to 0.75 and 1 maps to 1.
				return -r * (r - 2.0f);
			}

			// Quad.EasInOut (slow in, slow out)
			public static float EaseInOutOnUnitInterval(float r)
			{
				r *= 2.0f;

				if (r < 1.0f)
				{
					return 0.5f * r * r;
				}
				else
				{
					// Second half, with r in [1; 2]. At r = 1 it gives 0.5 and at r = 2 it gives
					// 1, so it joins the first half without a jump.
					return -0.5f * ((r - 1.0f) * (r - 3.0f) - 1.0f);
				}
			}

			// Quad.EaseOutIn
			public static float EaseOutInOnUnitInterval(float r)
			{
                // Doubles r so each half runs over [0; 1]. At r = 0.5 both branches give 0.5.
                r *= 2.0f;

                if (r > 1.0f)
				{
					// Ease-in on the second half, offset by 0.5 so it starts where the first half
					// ended.
					float _r = r - 1.0f; return 0.5f * _r * _r + 0.5f;
				}
				else
				{
					return -0.5f * r * (r - 2.0f);
				}
			}

			// Quad.EaseIn (starts slowly, then increases the velocity over time)
			public static float EaseIn(float r, float x0, float dx)
			{
				return dx * r * r + x0;
			}

			// Quad.EaseOut (starts fast, then decelerates)
			public static float EaseOut(float r, float x0, float dx)
			{
				return -dx * r * (r - 2.0f) + x0;
			}

			// Quad.EasInOut (slow in, slow out)
			public static float EaseInOut(float r, float x0, float dx)
			{
				r *= 2.0f;

				if (r < 1.0f)
				{
					return dx * 0.5f * r * r + x0;
				}
				else
				{
					return -dx * 0.5f * ((r - 1.0f) * (r - 3.0f) - 1.0f) + x0;
				}
			}
		}
	}
}
