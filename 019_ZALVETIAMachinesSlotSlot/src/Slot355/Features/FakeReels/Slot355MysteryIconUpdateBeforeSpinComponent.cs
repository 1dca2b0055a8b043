/*
 * Hooks the fake reels controller's UpdateFakeReelsBeforeSpin to the entry of the game state
 * machine's MakeRequest state, so the spinning icons are set as a spin is asked for. Registered
 * beside the after-spin component, it sets the reels on entering that state, and the other sets
 * them again on exiting it.
 */
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.GameStateMachine;
using ZALVETIA.Machines.Slot.Components;

namespace ZALVETIA.Machines.Slot.Slot.Slot355.Features.FakeReels
{
    /// <summary>The spinning icons set again as each spin is asked (the mystery icon shown as it starts).</summary>
    public class Slot355MysteryIconUpdateBeforeSpinComponent : SlotComponent
    {
        protected readonly IGameStateMachine<SpinResponse> _gameStateMachine;

        public Slot355MysteryIconUpdateBeforeSpinComponent(Slot355MultiEngineFakeReelsController fakeReelsController,
            IGameStateMachine<SpinResponse> gameStateMachine)
        {
            FakeReelsController = fakeReelsController;
            _gameStateMachine = gameStateMachine;
        }

        /// <summary>
        /// Exposed to subclasses so they can reach the same controller this component subscribes.
        /// </summary>
        protected Slot355MultiEngineFakeReelsController FakeReelsController { get; }

        public override void Initialize()
        {
            base.Initialize();
            _gameStateMachine.GetMakeRequest().Entering += FakeReelsController.UpdateFakeReelsBeforeSpin;
        }

        public override void Unsubscribe()
        {
            if (_gameStateMachine != null)
            {
                _gameStateMachine.GetMakeRequest().Entering -= FakeReelsController.UpdateFakeReelsBeforeSpin;
            }

            base.Unsubscribe();
        }
    }
}
