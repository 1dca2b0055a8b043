namespace ZALVETIA.Machines.Slot.Events.SlotEvents
{
    /// <summary>A slot popup opened over the reels.</summary>
    public class PopupIsOpened
    {
    }
}
