namespace ZALVETIA.Machines.Slot.Slot.Slot311.FakeReels
{
    /// <summary>The icon that Slot311's mystery icons show on its fake reels.</summary>
    public interface ISlot311MysteryIconProvider
    {
        int GetMysteryIcon();
    }
}
