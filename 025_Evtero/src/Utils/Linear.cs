/*
 * The identity curve on [0, 1], also kept as a ready-made delegate that callers can reuse.
 */
using System;

namespace Evtero.Utils
{
	public static partial class Tweeners
	{
		public static class Linear
		{
			public static readonly Func<float, float> LinearOnUnitIntervalDelegate = LinearOnUnitInterval;

			public static float LinearOnUnitInterval(float r)
			{
				return r;
			}
		}
	}
}
