using Slots.Common;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Components.BoardGame;

namespace ZALVETIA.Machines.Slot.SlotEventSenders
{
    /// <summary>
    /// Turns the dance board's won feature into the trigger its feature handlers start on: the trigger is sent holding
    /// a reference of its own, released once every listener has taken its own, so the trigger's task completes when the
    /// last listener releases it (at once when none takes one).
    /// </summary>
    public class DanceBoardEventSenderComponent : ListenerSlotComponent, IListener<DanceBoardEvents.FeatureWon>
    {
        public void Handle(DanceBoardEvents.FeatureWon message)
        {
            var triggered = new DanceBoardEvents.FeatureTriggered(message.FeatureId);
            triggered.AddRef();
            MachineEnvironment.EventAggregator.SendMessage(triggered);
            triggered.Release();
        }
    }
}
