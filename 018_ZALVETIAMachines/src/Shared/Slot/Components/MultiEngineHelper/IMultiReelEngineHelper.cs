using Evtero;

namespace ZALVETIA.Machines.Shared.Slot.Components.MultiEngineHelper
{
    /// <summary>
    /// The single-cell engines of a slot that plays one engine a cell beside its whole area (as its re-spins do):
    /// the engine of a cell (X its reel, Y its line) and the cell of an engine.
    /// </summary>
    public interface IMultiReelEngineHelper
    {
        /// <summary>The index of the engine that plays the cell.</summary>
        int GetEngineIndex(int reel, int line);

        /// <summary>The engine that plays the cell.</summary>
        ZALVETIA.Machines.Core.ReelEngine GetEngine(Point iconPosition);

        /// <summary>The cell that the engine of the index plays.</summary>
        Point GetReelEnginePointLocation(int engineIndex);
    }
}
