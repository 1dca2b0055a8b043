using System;
using Evtero;
using ReelsEngine;

namespace ZALVETIA.Machines.Slot
{
    /// <summary>
    /// A slot's reels as its scene places them: where the grid starts, its size and its symbols' size, the offset
    /// the reels are drawn at, the frame rate they move at and the grid's reels and rows. The easings are the
    /// engine's own unless set.
    /// </summary>
    public class DefaultReelsConfig : IReelsConfig
    {
        public const float DefaultFps = 60f;

        public Vector2D SlotPosition { get; set; }

        public Vector2D SlotSize { get; set; }

        public Vector2D SymbolSize { get; set; }

        public Vector2D Offset { get; set; }

        public float FPS { get; set; } = DefaultFps;

        public int ReelCount { get; set; }

        public int LineCount { get; set; }

        public Func<float, float, float, float> StartEasing { get; set; }

        public Func<float, float, float, float> StopEasing { get; set; }

        public Func<float, float, float, float> GetStartEasing(int reelIndex)
        {
            return StartEasing;
        }

        public Func<float, float, float, float> GetStopEasing(int reelIndex)
        {
            return StopEasing;
        }
    }
}
