using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.FakeReels;
using ZALVETIA.Machines.Slot.Slot.Slot333.FakeReels;

namespace ZALVETIA.Machines.Slot.Slot.Slot311.FakeReels.Component
{
    /// <summary>Slot311's fake reels made again as each spin is asked for, as Slot333's request component does.</summary>
    public class Slot311FakeReelsMakeRequestUpdateComponent : Slot333FakeReelsMakeRequestUpdateComponent
    {
        public Slot311FakeReelsMakeRequestUpdateComponent(IFakeReelsController fakeReelsController, IGameStateMachine<SpinResponse> gameStateMachine)
            : base(fakeReelsController, gameStateMachine)
        {
        }
    }
}
