/*
 * Ties the fake-reel refresh to the game state machine. Initialize subscribes to the Entering
 * events of the Idle, BeginFreeSpins and MakeRequest states, and each one calls the controller's
 * UpdateFakeReelsBeforeSpin. Unsubscribe removes the same three handlers before the base cleanup
 * runs.
 */
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.GameStateMachine;
using ZALVETIA.Machines.Slot.Components;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.FakeReels
{
    public class Slot424MysteryIconUpdateBeforeSpinComponent : SlotComponent
    {
        private readonly Slot424MultiEngineFakeReelsController _fakeReelsController;
        private readonly IGameStateMachine<SpinResponse> _gameStateMachine;

        public Slot424MysteryIconUpdateBeforeSpinComponent(Slot424MultiEngineFakeReelsController fakeReelsController, IGameStateMachine<SpinResponse> gameStateMachine)
        {
            _fakeReelsController = fakeReelsController;
            _gameStateMachine = gameStateMachine;
        }

        public override void Initialize()
        {
            base.Initialize();
            _gameStateMachine.GetIdle().Entering += UpdateFakeReels;
            _gameStateMachine.GetBeginFreeSpins().Entering += UpdateFakeReels;
            _gameStateMachine.GetMakeRequest().Entering += UpdateFakeReels;
        }

        public override void Unsubscribe()
        {
            // The handlers are only removed when a state machine was provided.
            if (_gameStateMachine != null)
            {
                _gameStateMachine.GetMakeRequest().Entering -= UpdateFakeReels;
                _gameStateMachine.GetIdle().Entering -= UpdateFakeReels;
                _gameStateMachine.GetBeginFreeSpins().Entering -= UpdateFakeReels;
            }
            
            base.Unsubscribe();
        }

        protected void UpdateFakeReels()
        {
            _fakeReelsController.UpdateFakeReelsBeforeSpin();
        }
    }
}
