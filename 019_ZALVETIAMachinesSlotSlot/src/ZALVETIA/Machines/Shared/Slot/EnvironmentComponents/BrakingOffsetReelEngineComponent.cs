using System;
using Evtero;
using ReelsEngine;

namespace ZALVETIA.Machines.Shared.Slot.EnvironmentComponents
{
    /// <summary>
    /// The reels' engine with that many more symbols on each reel beyond the window (the reels' offset, which the
    /// engine keeps out of view), so that a stack of that length runs in and brakes whole (103's builder gives its
    /// longest stacked icon's length).
    /// </summary>
    public class BrakingOffsetReelEngineComponent : ReelEngineComponent
    {
        private readonly int _brakingOffset;

        public BrakingOffsetReelEngineComponent(int brakingOffset)
        {
            _brakingOffset = brakingOffset;
        }

        public override ReelEngine CreatEngine()
        {
            return new ReelEngine(MachineEnvironment.Game, MachineEnvironment.IconRenderObject,
                MachineEnvironment.AnimIconRenderObject, MachineEnvironment.IconModel,
                new OffsetReelsConfig(MachineEnvironment.ReelConfig, _brakingOffset), MachineEnvironment.IconEnumerator,
                FixFirstLineShift);
        }

        /// <summary>The slot's reels config, its offset moved that many symbols further out of view.</summary>
        private sealed class OffsetReelsConfig : IReelsConfig
        {
            private readonly IReelsConfig _config;

            public OffsetReelsConfig(IReelsConfig config, int symbols)
            {
                _config = config;
                Offset = new Vector2D(config.Offset.X, config.Offset.Y - symbols * config.SymbolSize.Y);
            }

            public Vector2D SlotPosition => _config.SlotPosition;

            public Vector2D SlotSize => _config.SlotSize;

            public Vector2D SymbolSize => _config.SymbolSize;

            public Vector2D Offset { get; }

            public float FPS => _config.FPS;

            public int ReelCount => _config.ReelCount;

            public int LineCount => _config.LineCount;

            public Func<float, float, float, float> GetStartEasing(int reelIndex) => _config.GetStartEasing(reelIndex);

            public Func<float, float, float, float> GetStopEasing(int reelIndex) => _config.GetStopEasing(reelIndex);
        }
    }
}
