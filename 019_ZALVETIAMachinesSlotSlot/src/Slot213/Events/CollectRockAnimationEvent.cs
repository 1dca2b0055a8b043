namespace ZALVETIA.Machines.Slot.Slot.Slot213.Events
{
    /// <summary>The removed rocks' particles reached the bag.</summary>
    public class CollectRockAnimationEvent
    {
    }
}
