using Evtero.Fsm;
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.FakeReels;
using ZALVETIA.Machines.Slot.Components;

namespace ZALVETIA.Machines.Slot.Slot.Slot333.FakeReels
{
    /// <summary>
    /// Machine 333's part that 421 names (no file holds 333's folder; as 311's updates beside
    /// it): the fake reels made again each time a spin is asked for (the game state machine's MakeRequest), so that a
    /// spin shows the strips of the mode it is played in.
    /// </summary>
    public class Slot333FakeReelsMakeRequestUpdateComponent : SlotComponent
    {
        private const string MakeRequest = "MakeRequest";

        private readonly IFakeReelsController _fakeReelsController;
        private readonly IGameStateMachine<SpinResponse> _gameStateMachine;
        private BaseState _request;

        public Slot333FakeReelsMakeRequestUpdateComponent(IFakeReelsController fakeReelsController, IGameStateMachine<SpinResponse> gameStateMachine)
        {
            _fakeReelsController = fakeReelsController;
            _gameStateMachine = gameStateMachine;
        }

        public override void Initialize()
        {
            base.Initialize();
            if (!_gameStateMachine.HasState(MakeRequest))
                return;
            _request = _gameStateMachine.GetState<BaseState>(MakeRequest);
            _request.Entering += _fakeReelsController.UpdateFakeReels;
        }

        public override void Unsubscribe()
        {
            if (_request != null)
                _request.Entering -= _fakeReelsController.UpdateFakeReels;
            base.Unsubscribe();
        }
    }
}
