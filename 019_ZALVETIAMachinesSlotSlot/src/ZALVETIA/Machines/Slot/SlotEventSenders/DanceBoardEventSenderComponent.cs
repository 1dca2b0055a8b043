using System.Linq;
using Slots.Common;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Components.BoardGame;

namespace ZALVETIA.Machines.Slot.SlotEventSenders
{
    /// <summary>
    /// Turns the dance board's won feature into the trigger its feature handlers start on: the trigger is sent holding
    /// a reference of its own, released once every listener has taken its own, so the trigger's task completes when the
    /// last listener releases it (at once when none takes one). At the game's start, a board feature that the start's
    /// answer tells under way (its board's FeatureIdToStart) is sent as restored, once, before the start's state moves
    /// on, so its handler plays it on from there.
    /// </summary>
    public class DanceBoardEventSenderComponent : ListenerSlotComponent, IListener<DanceBoardEvents.FeatureWon>
    {
        public override void Subscribe()
        {
            base.Subscribe();
            GameStateMachine.InitGame.Entered += OnInitGame;
        }

        public override void Unsubscribe()
        {
            GameStateMachine.InitGame.Entered -= OnInitGame;
            base.Unsubscribe();
        }

        private void OnInitGame()
        {
            GameStateMachine.InitGame.Entered -= OnInitGame;
            var restored = CurrentResponse.GetDanceBoardGameItems().FirstOrDefault(board => board.FeatureIdToStart >= 0);
            if (restored != null)
                MachineEnvironment.EventAggregator.SendMessage(new DanceBoardEvents.FeatureRestored(restored.FeatureIdToStart));
        }

        public void Handle(DanceBoardEvents.FeatureWon message)
        {
            var triggered = new DanceBoardEvents.FeatureTriggered(message.FeatureId);
            triggered.AddRef();
            MachineEnvironment.EventAggregator.SendMessage(triggered);
            triggered.Release();
        }
    }
}
