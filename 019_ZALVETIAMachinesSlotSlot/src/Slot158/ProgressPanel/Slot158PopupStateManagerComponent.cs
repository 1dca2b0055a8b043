/*
 * Plays a named show animation on a popup scene object when a ShowProgressPopup message arrives.
 * The handler first sends a ShowNormalEvent that carries the sender's completion source, then runs
 * the popup's animation for the requested state through an ActionActivator driven by the game's
 * frame pulse. The activator is created in Initialize, so messages must not arrive before it, and
 * Dispose stops whatever animation is still running.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot158.ProgressPanel
{
    using ZALVETIA.Machines.Slot.Components;
    using ZALVETIA.Machines.Slot.Events;

    using Evtero.Actions;
    using Evtero.Actions.Interval;

    using ReelsEngine.BaseGame;
    using ReelsEngine.V2ToV3Migration;

    using Slots.Common;
    
    using System.Threading.Tasks;
    using Evtero.Components;
    using Evtero.Ext;
    using Evtero.Scene.V2;

    internal class Slot158PopupStateManagerComponent : ListenerSlotComponent, IListener<Slot158Events.ShowProgressPopup>
    {
        private ActionActivator _actionActivator;

        public override void Initialize()
        {
            base.Initialize();
            // The activator ticks on the game's FramePulse, so the fade advances with the game
            // frames.
            _actionActivator = new ActionActivator(((GameEnvironment)MachineEnvironment).Game.FramePulse, null);
        }

        private void ShowState(SceneObject popupObject, string state, TaskCompletionSource<bool> showTaskCompletionSource)
        {
            AbstractIntervalAction fadeAction = popupObject.GetAnimation(state);
            var showEvent = new SlotEvents.ShowNormalEvent(popupObject, showTaskCompletionSource, true);
            MachineEnvironment.EventAggregator.SendMessage(showEvent);
            // The single activator is reused, so a second popup message replaces the action that
            // is running.
            _actionActivator.Action = fadeAction;
            _actionActivator.Start();
        }

        public void Handle(Slot158Events.ShowProgressPopup message)
        {
            ShowState(message.PopupObject, message.State, message.PopupShowCompletionSource);
        }

        public override void Dispose()
        {
            _actionActivator?.Stop();
            base.Dispose();
        }
    }
}
