using System.Collections.Generic;

namespace ZALVETIA.Machines.Shared.Slot.ReelEngineInfra
{
    /// <summary>
    /// The engines of a slot that plays one engine a cell, found by their index or by the cell (its reel and
    /// line), and the cell's place on the view.
    /// </summary>
    public interface IReelEngineHelper
    {
        /// <summary>The engine of the index.</summary>
        ZALVETIA.Machines.Core.ReelEngine GetEngine(int engineIndex);

        /// <summary>The engine that plays the cell.</summary>
        ZALVETIA.Machines.Core.ReelEngine GetEngine(int reel, int line);

        /// <summary>The indexes of the engines of the reel's cells, top to bottom.</summary>
        List<int> GetEngineIndexes(int reel);

        /// <summary>The cell's place on the view, counted row by row.</summary>
        int GetPosition(int reel, int line);

        /// <summary>Whether the slot's engines are made (none before the game starts or after it closes).</summary>
        bool HasEngines { get; }
    }
}
