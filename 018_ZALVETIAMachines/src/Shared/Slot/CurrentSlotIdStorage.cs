namespace ZALVETIA.Machines.Shared.Slot
{
    /// <summary>
    /// Keeps the id of the machine the slot game factory builds.
    /// </summary>
    public class CurrentSlotIdStorage : ICurrentSlotIdStorage
    {
        public CurrentSlotIdStorage(int currentSlotId)
        {
            CurrentSlotId = currentSlotId;
        }

        public int CurrentSlotId { get; }
    }
}
