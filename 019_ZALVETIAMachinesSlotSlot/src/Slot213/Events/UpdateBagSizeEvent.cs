namespace ZALVETIA.Machines.Slot.Slot.Slot213.Events
{
    /// <summary>The bag's size (the spin's count feature) changed.</summary>
    public class UpdateBagSizeEvent
    {
        public UpdateBagSizeEvent(int bagSize)
        {
            BagSize = bagSize;
        }

        public int BagSize { get; }
    }
}
