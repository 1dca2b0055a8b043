namespace ZALVETIA.Machines.Slot.Components.LockItLink.Config
{
    /// <summary>A fake reel strip that a rectangular lock-it-link slot shows during its bonus re-spins (read from its config).</summary>
    public class RectFakeReelItem
    {
    }
}
