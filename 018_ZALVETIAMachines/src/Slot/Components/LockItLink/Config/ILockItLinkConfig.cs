namespace ZALVETIA.Machines.Slot.Components.LockItLink.Config
{
    /// <summary>
    /// The settings of a lock-it-link slot's bonus that every reel form shares; IRectLockItLinkConfig adds those of
    /// rectangular reels.
    /// </summary>
    public interface ILockItLinkConfig
    {
    }
}
