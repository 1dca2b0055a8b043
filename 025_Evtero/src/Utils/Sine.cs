/*
 * Sine easing curves over a quarter or half cosine wave, moving from x0 toward x0+dx.
 */
using System;

namespace Evtero.Utils
{
	public static partial class Tweeners
	{
		public static class Sine
		{
			// Sine.EaseIn (Sine function)
			public static float EaseIn(float r, float x0, float dx)
			{
				// At r=1, cos(π/2) = 0 leaves dx + x0; at r=0, cos 0 = 1 cancels the added dx and
				// leaves x0.
				return -dx * (float)Math.Cos(((Math.PI / 2.0) * r)) + dx + x0;
			}

			// Sine.EaseOut (Sine function)
			public static float EaseOut(float r, float x0, float dx)
			{
				return dx * (float)Math.Sin(((Math.PI / 2.0) * r)) + x0;
			}

			// Sine.EaseInOut (SineIn/Out)
			public static float EaseInOut(float r, float x0, float dx)
			{
				return -dx / 2.0f * (float)(Math.Cos(Math.PI * r) - 1.0) + x0;
			}
		}
	}
}
