using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.FakeReels;
using ZALVETIA.Machines.Slot.Slot.Slot311.FakeReels.Component;

namespace ZALVETIA.Machines.Slot.Slot.Slot377.FakeReels
{
    /// <summary>
    /// Slot377's spinning icons set again as a free spins' recovery is entered, as 311's component does it (its builder
    /// adds it under its own name; no file gives it more).
    /// </summary>
    public class Slot377FreeSpinsRecoveryFakeReelsUpdateComponent : Slot311FreeSpinsRecoveryFakeReelsUpdateComponent
    {
        public Slot377FreeSpinsRecoveryFakeReelsUpdateComponent(IFakeReelsController fakeReelsController,
            IGameStateMachine<SpinResponse> gameStateMachine)
            : base(fakeReelsController, gameStateMachine)
        {
        }
    }
}
