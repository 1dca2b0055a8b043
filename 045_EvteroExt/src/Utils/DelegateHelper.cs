using System;
using Evtero.Events;

namespace Evtero.Ext.Utils
{
    /// <summary>
    /// Additional helper for delegate processing.
    /// </summary>
    public static class DelegateHelper
    {
        /// <summary>
        /// Filter event type T, calling callback in this case and accept event.
        /// </summary>
        /// <typeparam name="T">Event type to filter</typeparam>
        /// <param name="e">Event to be filtered</param>
        public static void FilterEvent<T>(this Event e, Action callback)
          where T : Event
        {
            // Only events of type T are handled; any other event is left unaccepted, so it can
            // keep propagating.
            if (e is T)
            {
                callback();
                // The event is accepted after the callback, so the callback still sees the event
                // before it is accepted.
                e.Accept();
            }
        }

        /// <summary>
        /// Filter event type T, calling callback in this case; the event is accepted only when accept is true.
        /// </summary>
        public static void FilterEvent<T>(this Event e, Action callback, bool accept)
          where T : Event
        {
            if (e is T)
            {
                callback();
                if (accept)
                {
                    e.Accept();
                }
            }
        }

        /// <summary>
        /// Filter event type T and convert passed event to that type, calling callback in this case and passing event with new type, then accept event.
        /// </summary>
        /// <typeparam name="T">Event type to filter</typeparam>
        /// <param name="e">Event to be filtered</param>
        public static void FilterEvent<T>(this Event e, Action<T> callback)
          where T : Event
        {
            if (e is T)
            {
                // The cast cannot fail here because the type test above has already passed.
                callback((T)e);
                e.Accept();
            }
        }
    }
}
