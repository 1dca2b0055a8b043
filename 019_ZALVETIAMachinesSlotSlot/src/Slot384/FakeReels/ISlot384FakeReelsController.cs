using ZALVETIA.Machines.Shared.Slot.FakeReels;

namespace ZALVETIA.Machines.Slot.Slot.Slot384.FakeReels
{
    /// <summary>
    /// Slot384's fake reels' controller (its fake reels module registers it under this name and as the shared one).
    /// </summary>
    public interface ISlot384FakeReelsController : IFakeReelsController
    {
    }
}
