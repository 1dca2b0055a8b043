/*
 * Reuses Slot121Builder and changes only the scatter-pay component and the scatter icon list,
 * which holds ids 0 and 16.
 */
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Slot.Slot123;
using ZALVETIA.Machines.Slot.SlotCommon;
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    public class Slot123Builder : Slot121Builder
    {
        protected override void BuildScatterGameComponent()
        {
            // Icon 16 given here also appears in the scatter icon list.
            _components.Add(new Slot123ScatterPayStateMachineComponent(new ScatterType(false, 16), FooterComponent));
        }

        protected override List<int> GetScatterIcons()
        {
            return new List<int>() { 0, 16 };
        }
    }
}
