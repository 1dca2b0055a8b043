using ZALVETIA.Machines.Core;

namespace ZALVETIA.Machines.Shared.Slot.ReelEngineInfra
{
    /// <summary>
    /// Icons set in place on the reels, without a spin.
    /// </summary>
    public static class ReelEngineExtensions
    {
        /// <summary>The icon the reels stopped on at the reel and line becomes the one given (nothing while they spin).</summary>
        public static void SetIconId(this IReelEngine reelEngine, int reel, int line, int iconId)
        {
            var entity = reelEngine.GetStopedEntity(reel, line);
            if (entity != null)
            {
                reelEngine.EntityComponents.DrawableIndex.Set(entity, iconId);
            }
        }

        /// <summary>As SetIconId, on the icon the reel brakes onto, whether or not the reels have stopped.</summary>
        public static void ForceSetIconId(this IReelEngine reelEngine, int reel, int line, int iconId)
        {
            var entity = reelEngine.GetForceStopedEntity(reel, line);
            if (entity != null)
            {
                reelEngine.EntityComponents.DrawableIndex.Set(entity, iconId);
            }
        }

        /// <summary>
        /// The top left corner of the cell (X the reel, Y the line) on the slot: the slot's place and the cells before it,
        /// as 156's progress panel counts it.
        /// </summary>
        public static Evtero.Vector2D GetIconTopLeftPosition(this IReelEngine reelEngine, Evtero.Point cell)
        {
            var config = reelEngine.ReelConfig;
            return config.SlotPosition + new Evtero.Vector2D(cell.X * config.SymbolSize.X, cell.Y * config.SymbolSize.Y);
        }
    }
}
