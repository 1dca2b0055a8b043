using ZALVETIA.Machines.Shared.Slot.FakeReels;
using ZALVETIA.Machines.Slot.Components;

namespace ZALVETIA.Machines.Slot.Slot.Slot311.FakeReels.Component
{
    /// <summary>
    /// The fake reels (the strips the reels show while they spin) made when the game starts: the machine's fake reels
    /// controller updates them once the slot is initialized (a machine's subclass sets what they read first).
    /// </summary>
    public class Slot311FakeReelsInitGameUpdateComponent : SlotComponent
    {
        private readonly IFakeReelsController _fakeReelsController;

        public Slot311FakeReelsInitGameUpdateComponent(IFakeReelsController fakeReelsController)
        {
            _fakeReelsController = fakeReelsController;
        }

        public override void Initialize()
        {
            base.Initialize();
            _fakeReelsController.UpdateFakeReels();
        }
    }
}
