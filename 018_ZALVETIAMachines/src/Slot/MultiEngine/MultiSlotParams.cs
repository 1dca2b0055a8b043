using System.Collections.Generic;
using ReelsEngine;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.MultiEngine
{
    /// <summary>
    /// The parameters of a machine with several reel engines: each engine's slot parameters and its
    /// reels' configuration, in the engines' order.
    /// </summary>
    public class MultiSlotParams
    {
        public MultiSlotParams(IReadOnlyList<IGraphicsSlotParams> parameters, IReadOnlyList<IReelsConfig> reelConfigs)
        {
            Params = parameters;
            MultiReelConfigs = reelConfigs;
        }

        public IReadOnlyList<IGraphicsSlotParams> Params { get; }

        public IReadOnlyList<IReelsConfig> MultiReelConfigs { get; }
    }
}
