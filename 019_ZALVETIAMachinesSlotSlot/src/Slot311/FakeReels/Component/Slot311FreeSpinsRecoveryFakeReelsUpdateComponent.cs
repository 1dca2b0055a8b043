using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.FakeReels;
using ZALVETIA.Machines.Slot.Components;
using Evtero.Fsm;

namespace ZALVETIA.Machines.Slot.Slot.Slot311.FakeReels.Component
{
    /// <summary>
    /// The fake reels made again when a game is restored in the middle of its free spins (the game state machine's
    /// free spin recovery), so that they show the free spins' strips.
    /// </summary>
    public class Slot311FreeSpinsRecoveryFakeReelsUpdateComponent : SlotComponent
    {
        private const string FreeSpinRecovery = "FreeSpinRecovery";

        private readonly IFakeReelsController _fakeReelsController;
        private readonly IGameStateMachine<SpinResponse> _gameStateMachine;
        private BaseState _recovery;

        public Slot311FreeSpinsRecoveryFakeReelsUpdateComponent(IFakeReelsController fakeReelsController,
            IGameStateMachine<SpinResponse> gameStateMachine)
        {
            _fakeReelsController = fakeReelsController;
            _gameStateMachine = gameStateMachine;
        }

        public override void Initialize()
        {
            base.Initialize();
            if (!_gameStateMachine.HasState(FreeSpinRecovery))
                return;
            _recovery = _gameStateMachine.GetState<BaseState>(FreeSpinRecovery);
            _recovery.Entered += _fakeReelsController.UpdateFakeReels;
        }

        public override void Unsubscribe()
        {
            if (_recovery != null)
                _recovery.Entered -= _fakeReelsController.UpdateFakeReels;
            base.Unsubscribe();
        }
    }
}
