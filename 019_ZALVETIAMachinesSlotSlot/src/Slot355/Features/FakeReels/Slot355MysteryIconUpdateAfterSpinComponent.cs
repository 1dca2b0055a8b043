/*
 * Hooks the fake reels controller's UpdateFakeReels to the exit of the game state machine's
 * MakeRequest state, so each engine's spinning icons are rebuilt as the request state is left.
 * Initialize attaches the handler and Unsubscribe detaches it, so Unsubscribe only undoes a prior
 * Initialize.
 */
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.GameStateMachine;
using ZALVETIA.Machines.Slot.Components;

namespace ZALVETIA.Machines.Slot.Slot.Slot355.Features.FakeReels
{
    /// <summary>The spinning icons set again as each spin's answer comes (the mystery icon it names shown as the reels brake).</summary>
    public class Slot355MysteryIconUpdateAfterSpinComponent : SlotComponent
    {
        private readonly Slot355MultiEngineFakeReelsController _fakeReelsController;
        private readonly IGameStateMachine<SpinResponse> _gameStateMachine;

        public Slot355MysteryIconUpdateAfterSpinComponent(Slot355MultiEngineFakeReelsController fakeReelsController,
            IGameStateMachine<SpinResponse> gameStateMachine)
        {
            _fakeReelsController = fakeReelsController;
            _gameStateMachine = gameStateMachine;
        }

        public override void Initialize()
        {
            base.Initialize();
            _gameStateMachine.GetMakeRequest().Exited += _fakeReelsController.UpdateFakeReels;
        }

        public override void Unsubscribe()
        {
            if (_gameStateMachine != null)
            {
                // The same method group makes an equal delegate, so this removes the handler that
                // Initialize attached.
                _gameStateMachine.GetMakeRequest().Exited -= _fakeReelsController.UpdateFakeReels;
            }

            base.Unsubscribe();
        }
    }
}
