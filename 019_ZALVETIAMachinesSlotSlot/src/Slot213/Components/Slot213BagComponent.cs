/*
 * Connects the scene's bag display to Slot213BagController and drives it from game-state changes
 * and events. Initialize gives the controller a BagUiModel built on the scene node with id "bag".
 * After that, a restored game replays the stored count, entering the bonus sets the size to zero,
 * and UpdateBagSizeEvent and CollectRockAnimationEvent pass a size or the current response's count
 * to the controller. The component owns the controller and disposes it along with itself.
 */
using ZALVETIA.Machines.Slot.Slot.Slot213.Controllers;
using ZALVETIA.Machines.Slot.Slot.Slot213.Events;
using ZALVETIA.Machines.Slot.Slot.Slot213.Models;
using ReelsEngine.BaseGame.GameStateMachine.States;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.V2ToV3Migration;
using Slots.Common;
using Evtero.Scene.V3;

using ZALVETIA.Machines.Slot.Components;

namespace ZALVETIA.Machines.Slot.Slot.Slot213.Components
{
    internal class Slot213BagComponent : ListenerSlotComponent, IListener<UpdateBagSizeEvent>, IListener<CollectRockAnimationEvent>
    {
        private readonly Slot213BagController _bagController;

        public Slot213BagComponent(Slot213BagController bagController)
        {
            _bagController = bagController;
        }

        public override void Initialize()
        {
            base.Initialize();
            // Every handler below calls the controller, so this start state has to be in place
            // before any subscribed state change or event reaches them.
            var startBagState = new BagUiModel(MachineEnvironment.SlotScene.FindById("bag"), 1);
            _bagController.Initialize(startBagState);
        }

        public override void Subscribe()
        {
            base.Subscribe();
            GameStateMachine.InitGame.ParamedEntered += OnInitGameParamedEntered;
            GameStateMachine.Bonus.Entered += OnBonusEntered;
        }

        public override void Unsubscribe()
        {
            if (GameStateMachine != null)
            {
                GameStateMachine.InitGame.ParamedEntered -= OnInitGameParamedEntered;
                GameStateMachine.Bonus.Entered -= OnBonusEntered;
            }

            base.Unsubscribe();
        }

        private void OnBonusEntered()
        {
            _bagController.ChangeBagSize(0);
        }

        private void OnInitGameParamedEntered(SpinResponse current, SpinResponse previous)
        {
            // The count comes from CurrentResponse, not from the current parameter. When there is
            // no count feature, the restore is skipped and the bag keeps its start state.
            var countItem = CurrentResponse?.GetCountFeature();
            if (countItem == null) return;
            _bagController.RecoveryBagState(countItem.count);
        }

        public void Handle(UpdateBagSizeEvent message)
        {
            _bagController.ChangeBagSize(message.BagSize);
        }

        public void Handle(CollectRockAnimationEvent message)
        {
            // Unlike the restore path, this has no null check, so the current response must carry
            // a count feature when this event arrives.
            var collectedRocks = CurrentResponse.GetCountFeature().count;
            _bagController.RunCollectRockAnimation(collectedRocks);
        }

        public override void Dispose()
        {
            _bagController.Dispose();
            base.Dispose();
        }
    }
}
