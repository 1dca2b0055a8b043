using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.MultiEngine.SlotSwitch;

namespace ZALVETIA.Machines.Shared.Slot.MultiEngine.SlotSwitch
{
    /// <summary>Makes the slot switcher's modes once the slot's scene and engines stand.</summary>
    public class MultiModeSwitcherInitComponent : SlotComponent
    {
        protected MultiModeSlotSwitcherBase Switcher { get; }

        public MultiModeSwitcherInitComponent(MultiModeSlotSwitcherBase switcher)
        {
            Switcher = switcher;
        }

        public override void Initialize()
        {
            base.Initialize();
            Switcher.Initialize();
        }
    }
}
