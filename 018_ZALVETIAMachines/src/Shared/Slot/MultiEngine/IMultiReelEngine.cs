using System.Collections.Generic;
using ZALVETIA.Machines.Shared.Slot.Common.Environment;

namespace ZALVETIA.Machines.Shared.Slot.MultiEngine
{
    /// <summary>The reel engines of a machine that plays several side by side, in the engines' order, updated with the frame.</summary>
    public interface IMultiReelEngine : IUpdatable
    {
        /// <summary>The engines, by their index (the machines' core engines, as the MAAS machines read them).</summary>
        List<ZALVETIA.Machines.Core.ReelEngine> ReelEngines { get; }

        /// <summary>The index of the engine that plays now.</summary>
        int GetActiveEngineIndex();
    }
}
