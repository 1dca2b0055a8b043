using System.Collections.Generic;
using Evtero;
using ReelEngine = ZALVETIA.Machines.Core.ReelEngine;

namespace ZALVETIA.Machines.Shared.Slot.DynamicReelEngines
{
    /// <summary>
    /// The engines that play a dynamic-reels slot's reels for the last spin and the one before it (by their ids),
    /// and for the last spin by their reel's place, where the icon given stands.
    /// </summary>
    public interface IDynamicReelEnginesProvider
    {
        IDictionary<int, ReelEngine> GetNewReelEngines();

        IDictionary<int, ReelEngine> GetNewReelEnginesByPosition(Point iconIndex);

        IDictionary<int, ReelEngine> GetPrevReelEngines();
    }
}
