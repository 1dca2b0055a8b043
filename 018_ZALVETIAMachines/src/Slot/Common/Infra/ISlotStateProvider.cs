namespace ZALVETIA.Machines.Slot.Common.Infra
{
    /// <summary>Whether the slot plays free spins or auto spins now, as the machines' action providers ask it.</summary>
    public interface ISlotStateProvider
    {
        bool IsFreespins { get; }

        bool IsAutospins { get; }
    }
}
