using System;
using Evtero.Events;
using Evtero.Events.Filters;

namespace Slots.Common
{
    /// <summary>
    /// Runs an action when a node gets the event of the given name (a state machine event or a
    /// signal), and lets the event go on.
    /// </summary>
    public class EventFilterByEventName : AbstractEventFilter
    {
        private readonly string _eventName;
        private readonly Action _action;

        public EventFilterByEventName(string eventName, Action action)
        {
            _eventName = eventName;
            _action = action;
        }

        public override bool FilterEvent(IEventListener listener, Event e)
        {
            var name = (e as ParamEvent<string>)?.Param ?? (e as SignalEvent)?.Name;
            if (name == _eventName)
            {
                _action();
            }

            return false;
        }
    }
}
