using System.Collections.Generic;
using ZALVETIA.Machines.Slot.Common.LineModel;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Slot.Slot379
{
    /// <summary>
    /// The line models of a multi-engine slot, one for each engine its slot parameters name.
    /// </summary>
    public class Slot379MultiLineProvider : MultiLineProvider
    {
        public Slot379MultiLineProvider(IList<IGraphicsSlotParams> slotParams) : base(slotParams.Count)
        {
        }
    }
}
