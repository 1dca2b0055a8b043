namespace ZALVETIA.Machines.Slot.Slot.Slot270
{
    /// <summary>A watermark standing on a place of the reels (the place is its key in the watermark engine).</summary>
    public class Slot270WaterItem
    {
    }
}
