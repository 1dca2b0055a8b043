/*
 * An event filter that resends move, up and touch events to the listener, with their touches
 * rewritten by the supplied translation function. The _processing flag stops re-entry: a
 * FilterEvent call made while a translated event is being sent returns false, so that event is not
 * translated again. Returning true marks the original event as handled.
 */
using Evtero.Events;
using Evtero.Events.Filters;
using Evtero.Input;
using System;

namespace ZALVETIA.Machines
{
    public class PluginSceneEventFilter : AbstractEventFilter
    {
        private readonly Func<Evtero.Input.Touch, Evtero.Input.Touch> _funcTranslateTouch;
        private bool _processing;

        public PluginSceneEventFilter(Func<Evtero.Input.Touch, Evtero.Input.Touch> funcTranslateTouch)
        {
            _funcTranslateTouch = funcTranslateTouch;
        }

        public override bool FilterEvent(IEventListener listener, Event e)
        {
            if (_processing)
            {
                return false;
            }

            _processing = true;

            var processed = false;
            // Branches are checked in this order and the first match wins, so an event matching
            // several types is handled by the earliest branch.
            if (e is MoveEvent)
            {
                var moveEvent = (MoveEvent)e;
                listener.SendEvent(new MoveEvent(
                    _funcTranslateTouch(moveEvent.Touch), _funcTranslateTouch(moveEvent.MoveTouch)));
                processed = true;
            }
            else if (e is UpEvent)
            {
                var moveEvent = (UpEvent)e;
                listener.SendEvent(new UpEvent(_funcTranslateTouch(moveEvent.Touch), 
                    _funcTranslateTouch(moveEvent.UpTouch)));
                processed = true;
            }
            else if (e is TouchEvent)
            {
                var touchEvent = (TouchEvent)e;
                var touch = _funcTranslateTouch(touchEvent.Touch);
                listener.SendEvent(new TouchEvent(touch));
                processed = true;
            }

            // Cleared before returning; event types other than these three return false and pass
            // on unchanged.
            _processing = false;
            return processed;
        }
    }
}
