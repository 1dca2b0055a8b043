using System.Collections.Generic;
using ReelsEngine;

namespace ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators
{
    /// <summary>Each engine's reels config of a multi-engine slot, by the engine's index.</summary>
    public interface IMultiReelsConfigs
    {
        IReadOnlyList<IReelsConfig> ReelsConfigs { get; }
    }
}
