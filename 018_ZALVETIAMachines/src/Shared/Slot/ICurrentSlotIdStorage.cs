namespace ZALVETIA.Machines.Shared.Slot
{
    /// <summary>
    /// The id of the machine being played (its routes and configs are named by it).
    /// </summary>
    public interface ICurrentSlotIdStorage
    {
        int CurrentSlotId { get; }
    }
}
