using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.MultiEngine
{
    /// <summary>Where each engine of a multi-engine slot lies on the view, in the engines' order.</summary>
    public interface IMultiEngineReelMapping
    {
        List<MultiEngineReelMapping> ReelMappings { get; }
    }
}
