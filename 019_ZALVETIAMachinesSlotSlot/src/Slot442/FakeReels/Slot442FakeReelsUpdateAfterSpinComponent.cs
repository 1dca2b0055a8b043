/*
 * Asks the fake reels controller to refresh each time the state machine leaves its make-request
 * state. It skips the refresh while the respin tag is set, so the respin strip chosen from shared
 * storage stays in place for the whole respin mode. Initialize adds the handler and Unsubscribe
 * removes the same method group, so the two calls pair up.
 */
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.SharedServices;
using ZALVETIA.Machines.Shared.Slot.FakeReels;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.GameStateMachine;
using ZALVETIA.Machines.Slot.Components;
using Evtero.Fsm;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.FakeReels
{
    public class Slot442FakeReelsUpdateAfterSpinComponent : SlotComponent
    {
        public Slot442FakeReelsUpdateAfterSpinComponent(IGameStateMachine<SpinResponse> gameStateMachine, 
            IFakeReelsController fakeReelsController, 
            ISlotSharedDataStorage sharedDataStorage)
        {
            _gameStateMachine = gameStateMachine;
            _fakeReelsController = fakeReelsController;
            _sharedDataStorage = sharedDataStorage;
        }

        public override void Initialize()
        {
            base.Initialize();
            _gameStateMachine.GetMakeRequest().Exited += UpdateFakeReels;
        }

        public override void Unsubscribe()
        {
            // The field is only null if the constructor received null. The check lets Unsubscribe
            // still reach base.Unsubscribe in that case.
            if (_gameStateMachine != null)
            {
                _gameStateMachine.GetMakeRequest().Exited -= UpdateFakeReels;
            }

            base.Unsubscribe();
        }

        private void UpdateFakeReels()
        {
            if (!_sharedDataStorage.ContainsTag("RespinModeFakeReels"))
            {
                _fakeReelsController.UpdateFakeReels();
            }
        }

        private readonly IFakeReelsController _fakeReelsController;
        private readonly IGameStateMachine<SpinResponse> _gameStateMachine;
        private readonly ISlotSharedDataStorage _sharedDataStorage;
    }
}
