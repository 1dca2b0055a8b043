namespace ZALVETIA.Machines.Shared.Slot.SlotControllerBaseInfra
{
    /// <summary>A controller of the slot's own (a button, a panel) that a machine's module registers, made as the slot starts.</summary>
    public interface ISlotControllerFactory
    {
        void Launch();
    }
}
