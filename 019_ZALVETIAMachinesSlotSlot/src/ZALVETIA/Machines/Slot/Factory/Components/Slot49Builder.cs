using System.Collections.Generic;
using ZALVETIA.Machines.Slot.Slot.Slot49;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.SlotCommon.Slot49;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    /// <summary>
    /// Builds machine 49 from its classes: a ways slot (its wins frame their icons, no paylines: the ways' line
    /// model and action plans; the scatter's line, index 0, is no way) on the default component set.
    /// </summary>
    public class Slot49Builder : CommonComponentsBuilder
    {
        public override IGraphicsSlotParams GetSlotParameters()
        {
            return new NWaysGraphicsSlotParams();
        }

        protected override void BuildActionPlanBuilderComponent()
        {
            _components.Add(new NWaysActionPlanBuilderComponent(new List<int> { 0 }));
        }
    }
}
