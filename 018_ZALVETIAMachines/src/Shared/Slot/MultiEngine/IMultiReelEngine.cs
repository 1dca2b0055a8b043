using System.Collections.Generic;
using ReelsEngine;

namespace ZALVETIA.Machines.Shared.Slot.MultiEngine
{
    /// <summary>The reel engines of a machine that plays several side by side, in the engines' order.</summary>
    public interface IMultiReelEngine
    {
        /// <summary>The engines, by their index.</summary>
        List<ReelEngine> ReelEngines { get; }

        /// <summary>The index of the engine that plays now.</summary>
        int GetActiveEngineIndex();
    }
}
