using System.Collections.Generic;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Shared.Slot.MultiEngine
{
    /// <summary>
    /// A spin response split over the engines of a multi-engine slot, by the engine's index: its part of the view
    /// (reel by reel), its win lines, whether it plays the response.
    /// </summary>
    public interface IMultiEngineResponseHolder
    {
        List<List<List<int>>> SubViewReels { get; }

        List<List<Line>> SubWinLines { get; }

        List<bool> IsActiveEngines { get; }

        /// <summary>Forgets the last response's parts (each engine's entry kept, emptied).</summary>
        void Clear();
    }
}
