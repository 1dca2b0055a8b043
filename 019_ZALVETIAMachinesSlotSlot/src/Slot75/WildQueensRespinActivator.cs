/*
 * Adapts a popup scene object to the reel animation activator interface and ignores all reel and
 * icon arguments. Start and Stop send show and hide events to the popup's state machine. The
 * reported duration is that of the show state's enter action.
 */
using Evtero.Events;
using Evtero.Scene.V2;
using ReelsEngine;

namespace ZALVETIA.Machines.Slot.Slot.Slot75
{
    internal class WildQueensRespinActivator : IReelAnimationActivator
    {
        private readonly SceneObject _popup;

        public WildQueensRespinActivator(SceneObject popup)
        {
            _popup = popup;
        }

        public ReelEngine Engine { get; set; }

        public void Deinitialize()
        {
            _popup.Deinitialize();
        }

        public void Start(int reelNumber, int iconPosition, int iconIndex, int animationNumber)
        {
            _popup.StateMachine.SendEvent(new ParamEvent<string>("show"));
        }

        public void Stop(int reelNumber, int iconPosition, int iconIndex, int animationNumber)
        {
            _popup.StateMachine.SendEvent(new ParamEvent<string>("hide"));
        }

        public float AnimationDuration(int reelNumber, int iconPosition, int iconIndex, int animationNumber)
        {
            return _popup.StateMachine.FindStateById("show").EnterAction.DurationInMilliseconds;
        }
    }
}
