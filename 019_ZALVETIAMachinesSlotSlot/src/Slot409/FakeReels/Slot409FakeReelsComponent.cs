/*
 * Refreshes the fake reels each time the game state machine enters either the idle state or the
 * make-request state, by forwarding to the injected fake reels controller. Handlers attach in
 * Initialize and detach in Unsubscribe.
 */
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.FakeReels;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.GameStateMachine;
using ZALVETIA.Machines.Slot.Components;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.FakeReels
{
    public class Slot409FakeReelsComponent : SlotComponent
    {
        private readonly IGameStateMachine<SpinResponse> _stateMachine;
        private readonly IFakeReelsController _fakeReelsController;

        public Slot409FakeReelsComponent(
            IGameStateMachine<SpinResponse> stateMachine,
            IFakeReelsController fakeReelsController)
        {
            _stateMachine = stateMachine;
            _fakeReelsController = fakeReelsController;
        }

        public override void Initialize()
        {
            base.Initialize();
            _stateMachine.GetIdle().Entering += UpdateFakeReels;
            _stateMachine.GetMakeRequest().Entering += UpdateFakeReels;
        }

        public override void Unsubscribe()
        {
            // Removal names the same method on the same instance, so the delegates compare equal
            // and both handlers added in Initialize are really detached.
            _stateMachine.GetIdle().Entering -= UpdateFakeReels;
            _stateMachine.GetMakeRequest().Entering -= UpdateFakeReels;
            base.Unsubscribe();
        }

        private void UpdateFakeReels()
        {
            _fakeReelsController.UpdateFakeReels();
        }
    }
}
