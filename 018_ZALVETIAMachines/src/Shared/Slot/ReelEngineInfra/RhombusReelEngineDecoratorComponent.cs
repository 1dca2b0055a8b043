using Evtero;
using ZALVETIA.Machines.Core;

namespace ZALVETIA.Machines.Shared.Slot.ReelEngineInfra
{
    /// <summary>
    /// The slot's reel engine read and written by its cells as a rhombus: through the engine where it is a rhombus one
    /// (it knows its reels' shifts), else on the plain grid of its symbols.
    /// </summary>
    public class RhombusReelEngineDecoratorComponent : IRhombusReelEngine
    {
        private readonly IReelEngine _reelEngine;

        public RhombusReelEngineDecoratorComponent(IReelEngine reelEngine)
        {
            _reelEngine = reelEngine;
        }

        public Vector2D GetIconPositionOnReels(Point position)
        {
            if (_reelEngine is IRhombusReelEngine rhombus)
            {
                return rhombus.GetIconPositionOnReels(position);
            }

            var config = _reelEngine.ReelConfig;
            return new Vector2D(position.X * config.SymbolSize.X + config.Offset.X, position.Y * config.SymbolSize.Y + config.Offset.Y);
        }

        public int GetStopedIconIndex(int reel, int line)
        {
            var entity = _reelEngine.GetStopedEntity(reel, line);
            return entity != null ? _reelEngine.EntityComponents.DrawableIndex.Get(entity) : -1;
        }

        public void SetIconId(int reel, int line, int iconId) => _reelEngine.SetIconId(reel, line, iconId);

        public void ForceSetIconId(int reel, int line, int iconId) => _reelEngine.ForceSetIconId(reel, line, iconId);
    }
}
