using System.Collections.Generic;
using ZALVETIA.Machines.Slot.Common.LineModel;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Slot.Slot355
{
    /// <summary>The 355 family's line models: one an engine of the slot's parameters (a cell's or the animation's).</summary>
    public class Slot355MultiLineProvider : MultiLineProvider
    {
        public Slot355MultiLineProvider(IList<IGraphicsSlotParams> enginesParams) : base(enginesParams.Count)
        {
        }
    }
}
