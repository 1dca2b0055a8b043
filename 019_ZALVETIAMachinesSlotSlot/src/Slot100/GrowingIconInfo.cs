namespace ZALVETIA.Machines.Slot.Slot.Slot100
{
    /// <summary>A value of the spin's growing icon feature: the icon grown at a cell (counted row by row).</summary>
    public class GrowingIconInfo
    {
        public int iconPosition;

        public int iconId;
    }
}
