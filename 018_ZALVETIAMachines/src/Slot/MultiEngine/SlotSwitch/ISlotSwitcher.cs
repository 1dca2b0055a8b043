namespace ZALVETIA.Machines.Slot.MultiEngine.SlotSwitch
{
    /// <summary>A slot switcher that makes its modes' activation controllers itself, once, before it switches.</summary>
    public interface ISlotSwitcher : IMultiModeSlotSwitcher
    {
        void Initialize();
    }
}
