/*
 * Layout and timing settings for the reels: positions and sizes as Vector2D, a frame rate, reel
 * and line counts, and start and stop easing functions for each reel.
 */
using Evtero;
using System;

namespace ReelsEngine 
{
	public interface IReelsConfig
	{
		Vector2D SlotPosition { get; }
		Vector2D SlotSize { get; }
		Vector2D SymbolSize { get; }
		Vector2D Offset { get; }
		float FPS { get; }
		int ReelCount { get; }
		int LineCount { get; }
		Func<float, float, float, float> GetStartEasing(int reelIndex);
		Func<float, float, float, float> GetStopEasing(int reelIndex);
	}
}
