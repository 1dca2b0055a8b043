using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Slot.Slot.Slot355.Features.FakeReels;

namespace ZALVETIA.Machines.Slot.Slot.Slot377.FakeReels
{
    /// <summary>
    /// Slot377's spinning icons set again as each spin is asked, the mystery icon shown on them, as 355's component does
    /// it (its builder adds it beside 355's update after the spin; no file gives it more).
    /// </summary>
    public class Slot377MysteryIconUpdateBeforeSpinComponent : Slot355MysteryIconUpdateBeforeSpinComponent
    {
        public Slot377MysteryIconUpdateBeforeSpinComponent(Slot355MultiEngineFakeReelsController fakeReelsController,
            IGameStateMachine<SpinResponse> gameStateMachine)
            : base(fakeReelsController, gameStateMachine)
        {
        }
    }
}
