using Evtero.Entities;
using ZALVETIA.Machines.Core;

namespace ZALVETIA.Machines.Shared.Slot.SlotMode
{
    /// <summary>The engines of a game mode that play one row each (the re-spins' grids).</summary>
    public static class SlotModeEngineExtensions
    {
        /// <summary>The icon the engine's reel stopped on, in its one row.</summary>
        public static Entity GetStopedEntity(this IReelEngine engine, int reelIndex)
        {
            return engine.GetStopedEntity(reelIndex, 0);
        }
    }
}
