/*
 * Extends the Slot355 before-spin mystery icon updater so that entering the respins recovery state
 * also sets the RespinFakeReels tag in shared storage and refreshes the fake reels.
 * Slot417MultiEngineMysteryIconProvider checks that tag to pick dimmed icons when there is no
 * mystery icon.
 */
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.SharedServices;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.GameStateMachine;
using ZALVETIA.Machines.Slot.Slot.Slot355.Features.FakeReels;

namespace ZALVETIA.Machines.Slot.Slot.Slot417.FakeReels
{
    public class Slot417MysteryIconUpdateBeforeSpinComponent : Slot355MysteryIconUpdateBeforeSpinComponent
    {
        private readonly ISlotSharedDataStorage _sharedDataStorage;
        
        public Slot417MysteryIconUpdateBeforeSpinComponent(
            Slot355MultiEngineFakeReelsController fakeReelsController,
            IGameStateMachine<SpinResponse> gameStateMachine,
            ISlotSharedDataStorage sharedDataStorage)
            : base(fakeReelsController, gameStateMachine)
        {
            _sharedDataStorage = sharedDataStorage;
        }

        public override void Initialize()
        {
            base.Initialize();
            // Subscribed after the base setup; Unsubscribe removes this same handler.
            _gameStateMachine.GetReSpinsRecovery().Entering += UpdateRespinFakeReels;
        }

        public override void Unsubscribe()
        {
            // The null check lets Unsubscribe run even when the state machine was never provided.
            if (_gameStateMachine != null)
            {
                _gameStateMachine.GetReSpinsRecovery().Entering -= UpdateRespinFakeReels;
            }
            
            base.Unsubscribe();
        }

        private void UpdateRespinFakeReels()
        {
            // The tag is set before the refresh so the refresh can already see it; this class
            // never removes it.
            _sharedDataStorage.Set<bool>("RespinFakeReels", true);
            FakeReelsController.UpdateFakeReelsBeforeSpin();
        }
    }
}
