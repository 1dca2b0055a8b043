namespace ZALVETIA.Machines.Slot.Slot.Slot236
{
    /// <summary>
    /// Slot236's settings, as its random wild controller reads them: the icon its random wilds show.
    /// </summary>
    public interface ISlot236Config
    {
        int RandomWildIconId { get; }
    }
}
