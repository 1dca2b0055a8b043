using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Slot.Slot.Slot333.FakeReels;

namespace ZALVETIA.Machines.Slot.Slot.Slot384.FakeReels
{
    /// <summary>
    /// Slot384's fake reels made again before each spin's request (its free spins' modes change its reels), as
    /// Slot333's request component does.
    /// </summary>
    public class Slot384UpdateFakeReelsBeforeSpinComponent : Slot333FakeReelsMakeRequestUpdateComponent
    {
        public Slot384UpdateFakeReelsBeforeSpinComponent(ISlot384FakeReelsController fakeReelsController,
            IGameStateMachine<SpinResponse> gameStateMachine)
            : base(fakeReelsController, gameStateMachine)
        {
        }
    }
}
