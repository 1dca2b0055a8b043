using System.Collections.Generic;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.MultiEngine
{
    /// <summary>The parameters of a slot with several reel engines: each engine's own, in the engines' order.</summary>
    public interface IMultiEngineSlotParams : IGraphicsSlotParams
    {
        List<IGraphicsSlotParams> Params { get; }
    }
}
