/*
 * Builds Slot224 as Slot125Builder with two changes: the start-slot animation step adds nothing,
 * and a tooltip component bound to "pt_button" is appended after the base's additional components.
 */
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Slot.Slot224;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    public class Slot224Builder : Slot125Builder
    {
        protected override void BuildStartSlotAnimationComponent()
        {
        }
        protected override void BuildAdditionalComponents()
        {
            base.BuildAdditionalComponents();
            _components.Add(new Slot224TooltipComponent("pt_button"));
        }
    }
}
