using ZALVETIA.Machines.Slot.MultiEngine.SlotSwitch;

namespace ZALVETIA.Machines.Shared.Slot.MultiEngine.SlotSwitch
{
    /// <summary>The game modes that the default slot switcher shows (DefaultMultiModeSlotSwitcher).</summary>
    public interface IDefaultSwitcherConfig : ISlotSwitcherEngineConfig
    {
    }
}
