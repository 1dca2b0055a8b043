namespace ZALVETIA.Machines.Shared.Slot.FakeReels
{
    /// <summary>
    /// Sets the strips the reels show while they spin (the fake reels) for the game's current mode.
    /// </summary>
    public interface IFakeReelsController
    {
        void UpdateFakeReels();
    }
}
