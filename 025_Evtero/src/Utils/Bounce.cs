/*
 * Bounce easing curves: EaseOut is made of four parabolic arcs over r, and EaseIn and EaseInOut
 * are built by mirroring and halving it.
 */
namespace Evtero.Utils
{
	public static partial class Tweeners
	{
		public static class Bounce
		{
			// ease in (bouncing inside from 0)
			public static float EaseIn(float r, float x0, float dx)
			{
				return dx - EaseOut(1.0f - r, 0.0f, dx) + x0;
			}

			// ease out (bouncing outside to 1)
			public static float EaseOut(float r, float x0, float dx)
			{
				// The arcs split at r = 1, 2 and 2.5 over 2.75; each later arc dips less, to 0.75,
				// 0.9375 and 0.984375 of dx.
				if (r < (1.0 / 2.75))
				{
					return dx * (7.5625f * r * r) + x0;
				}
				else if (r < (2.0 / 2.75))
				{
					r = r - (1.5f / 2.75f); return dx * (7.5625f * r * r + 0.75f) + x0;
				}
				else if (r < (2.5 / 2.75))
				{
					r = r - (2.25f / 2.75f); return dx * (7.5625f * r * r + 0.9375f) + x0;
				}
				else
				{
					// At r=1 this arc gives 7.5625·(0.125/2.75)² + 0.984375 = 1, so the curve ends
					// at x0+dx.
					r = r - (2.625f / 2.75f); return dx * (7.5625f * r * r + 0.984375f) + x0;
				}
			}

			// Bounce.easeInOut - from 0 to 1 and back
			public static float EaseInOut(float r, float x0, float dx)
			{
				r *= 2.0f;

				if (r < 1.0f)
				{
					return EaseIn(r, 0.0f, dx) * 0.5f + x0;
				}
				else
				{
					return EaseOut(r - 1.0f, 0.0f, dx) * 0.5f + dx * 0.5f + x0;
				}
			}
		}
	}
}
