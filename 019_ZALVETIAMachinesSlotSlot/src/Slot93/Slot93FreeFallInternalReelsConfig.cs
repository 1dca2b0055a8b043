/*
 * Supplies the easing curves for starting and stopping reels: start uses an exponential ease-out
 * fed with doubled time, and stop uses a back-style ease-in-out with a reduced overshoot constant.
 */
using System;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.Slot57;
using static Evtero.Utils.Tweeners;
using ReelsEngine;

namespace ZALVETIA.Machines.Slot.Slot.Slot93
{
	internal class Slot93FreeFallInternalReelsConfig : Slot57InternalReelsConfig
	{
		public Slot93FreeFallInternalReelsConfig(IReelsConfig config) 
			: base(config)
		{
		}

		public override Func<float, float, float, float> GetStartEasing(int reelIndex)
		{
			return (time, start, dx) => Expo.EaseOut(time * 2, start, dx);
		}

		/// <summary>
		/// Takes normalized time r, start x0 and distance dx, with k = 0.75 * 1.525 = 1.14375. At r
		/// 0.5 the value is x0 + dx / 2 and at r 1 it is x0 + dx. Early in the first half the cubic
		/// term is negative, so the value dips slightly below x0 before rising.
		/// </summary>
		public static float StopEasing(float r, float x0, float dx)
		{
			const float k = 0.75f * 1.525f;
			r *= 2;
			if (r < 1) return dx / 2 * (r * r * ((k + 1) * r - k)) + x0;
			return dx / 2 * ((r -= 2) * r * ((k + 1) * r + k) + 2) + x0;
		}

		public override Func<float, float, float, float> GetStopEasing(int reelIndex)
		{
			return StopEasing;
		}
	}
}
