/*
 * Keeps the fake reels current by asking the fake reels controller to rebuild them each time the
 * game state machine enters one of five states: idle, begin free spins, begin re-spins, re-spins
 * recovery and make request. Initialize adds the same private handler to each of these states'
 * Entering events, and Unsubscribe removes it from the same five. Any state added to or dropped
 * from one list has to change in the other too, or a handler stays attached.
 */
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.FakeReels;
using ZALVETIA.Machines.Shared.SharedServices;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.GameStateMachine;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Slot.Slot442.Model;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.FakeReels
{
    public class Slot442FakeReelsUpdateBeforeSpinComponent : SlotComponent
    {
        private readonly IFakeReelsController _fakeReelsController;
        private readonly IGameStateMachine<SpinResponse> _gameStateMachine;
        private readonly ISlotSharedDataStorage _sharedDataStorage;
        private readonly IResponseProvider<Slot442MaasStartGameModel> _startGameProvider;

        public Slot442FakeReelsUpdateBeforeSpinComponent
        (
            IFakeReelsController fakeReelsController,
            IGameStateMachine<SpinResponse> gameStateMachine,
            ISlotSharedDataStorage sharedDataStorage,
            IResponseProvider<Slot442MaasStartGameModel>  startGameProvider
        )
        {
            _fakeReelsController = fakeReelsController;
            _gameStateMachine = gameStateMachine;
            _sharedDataStorage = sharedDataStorage;
            _startGameProvider = startGameProvider;
        }

        /// <summary>
        /// Must run before those states are entered for the reels to refresh. Each call adds one
        /// more subscription per state, so calling it twice would rebuild the reels twice on every
        /// entry.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            _gameStateMachine.GetIdle().Entering += UpdateFakeReels;
            _gameStateMachine.GetBeginFreeSpins().Entering += UpdateFakeReels;
            _gameStateMachine.GetBeginReSpins().Entering += UpdateFakeReels;
            _gameStateMachine.GetReSpinsRecovery().Entering += UpdateFakeReels;
            _gameStateMachine.GetMakeRequest().Entering += UpdateFakeReels;
        }

        /// <summary>
        /// Removes the handler through the same method group it was added with. The null check
        /// skips removal when no state machine was injected.
        /// </summary>
        public override void Unsubscribe()
        {
            if (_gameStateMachine != null)
            {
                _gameStateMachine.GetIdle().Entering -= UpdateFakeReels;
                _gameStateMachine.GetBeginFreeSpins().Entering -= UpdateFakeReels;
                _gameStateMachine.GetBeginReSpins().Entering -= UpdateFakeReels;
                _gameStateMachine.GetReSpinsRecovery().Entering -= UpdateFakeReels;
                _gameStateMachine.GetMakeRequest().Entering -= UpdateFakeReels;
            }

            base.Unsubscribe();
        }

        /// <summary>
        /// The event passes nothing in; the controller reads the mode tag and the config itself
        /// when it rebuilds.
        /// </summary>
        private void UpdateFakeReels()
        {
            _fakeReelsController.UpdateFakeReels();
        }
    }
}
