/*
 * Lets an event source call a subscriber without keeping the subscriber alive. The handler reaches
 * the subscriber only through a WeakReference, and it is the handler's OnEvent that gets attached
 * to the event. On each raise it checks whether the subscriber still exists: if so, it casts it
 * back to C and passes it to the action with the event arguments; if not, it calls the unsubscribe
 * delegate so the handler detaches itself. The four generic forms differ only in how many event
 * arguments they forward, and the static Make overloads build them with types inferred from the
 * arguments.
 */
using System;

namespace Evtero.Utils
{
    /// <summary>
    /// The base holds the source strongly, because unsubscribing needs it, and the subscriber only
    /// weakly.
    /// </summary>
    public abstract class WeakEventHandlerBase<S>
    { 
        public readonly WeakReference WeakReference;
        public readonly S Source;

        protected WeakEventHandlerBase(S source, object subscriber)
        {
            Source = source;
            WeakReference = new WeakReference(subscriber);
        }
    }

    public class WeakEventHandler<S, C> : WeakEventHandlerBase<S>
    { 
        private readonly Action<S, Action> _unsubscribe;
        /// <summary>
        /// The action receives the subscriber as a parameter. An action that captured the
        /// subscriber itself would keep it alive through this field, and the weak reference would
        /// never clear.
        /// </summary>
        private readonly Action<C> _action;

        public WeakEventHandler(S source, C subscriber, Action<C> action, Action<S, Action> unsub) : base(source, subscriber)
        {
            _unsubscribe = unsub;
            _action = action;
        }

        public void OnEvent()
        {
            var subscriber = WeakReference.Target;
            if (subscriber != null)
            {
                _action((C)subscriber);
            }
            else
            {
                // Delegates compare equal when their target and method match, so the new OnEvent
                // delegate built here equals the one the implicit conversion attached to the
                // event, and unsub can remove it with -=.
                _unsubscribe(Source, OnEvent);
            }
        }

        /// <summary>
        /// Attach the handler through this conversion, for example source.Changed += handler, so
        /// the attached delegate's target is the handler and its method is OnEvent.
        /// </summary>
        public static implicit operator Action(WeakEventHandler<S,C> handler)
        {
            return handler.OnEvent;
        }
    }

    public class WeakEventHandler<S, C, T> : WeakEventHandlerBase<S>
    {
        private readonly Action<S, Action<T>> _unsubscribe;
        private readonly Action<C, T> _action;

        public WeakEventHandler(S source, C subscriber, Action<C, T> action, Action<S, Action<T>> unsub) : base(source, subscriber)
        {
            _unsubscribe = unsub;
            _action = action;
        }

        public void OnEvent(T param)
        {
            var subscriber = WeakReference.Target;
            if (subscriber != null)
            {
                _action((C)subscriber, param);
            }
            else
            {
                // As in the form without arguments, the delegate removed here equals the one that
                // was attached.
                _unsubscribe(Source, OnEvent);
            }
        }

        public static implicit operator Action<T>(WeakEventHandler<S, C, T> handler)
        {
            return handler.OnEvent;
        }
    }

    public class WeakEventHandler<S, C, T1, T2> : WeakEventHandlerBase<S>
    {
        private readonly Action<S, Action<T1, T2>> _unsubscribe;
        private readonly Action<C, T1, T2> _action;

        public WeakEventHandler(S source, C subscriber, Action<C, T1, T2> action, Action<S, Action<T1, T2>> unsub) : base(source, subscriber)
        {
            _unsubscribe = unsub;
            _action = action;
        }

        public void OnEvent(T1 param1, T2 param2)
        {
            var subscriber = WeakReference.Target;
            if (subscriber != null)
            {
                _action((C)subscriber, param1, param2);
            }
            else
            {
                _unsubscribe(Source, OnEvent);
            }
        }

        public static implicit operator Action<T1, T2>(WeakEventHandler<S, C, T1, T2> handler)
        {
            return handler.OnEvent;
        }
    }

    public class WeakEventHandler<S, C, T1, T2, T3> : WeakEventHandlerBase<S>
    {
        private readonly Action<S, Action<T1, T2, T3>> _unsubscribe;
        private readonly Action<C, T1, T2, T3> _action;

        public WeakEventHandler(S source, C subscriber, Action<C, T1, T2, T3> action, Action<S, Action<T1, T2, T3>> unsub) : base(source, subscriber)
        {
            _unsubscribe = unsub;
            _action = action;
        }

        public void OnEvent(T1 param1, T2 param2, T3 param3)
        {
            var subscriber = WeakReference.Target;
            if (subscriber != null)
            {
                _action((C)subscriber, param1, param2, param3);
            }
            else
            {
                _unsubscribe(Source, OnEvent);
            }
        }

        public static implicit operator Action<T1, T2, T3>(WeakEventHandler<S, C, T1, T2, T3> handler)
        {
            return handler.OnEvent;
        }
    }

    public static class WeakEventHandler
    {
        public static WeakEventHandler<S, C> Make<S, C>(S source, C subscriber, Action<C> action, Action<S, Action> unsub)
        {
            return new WeakEventHandler<S, C>(source, subscriber, action, unsub);
        }

        public static WeakEventHandler<S, C, T> Make<S, C, T>(S source, C subscriber, Action<C, T> action, Action<S, Action<T>> unsub)
        {
            return new WeakEventHandler<S, C, T>(source, subscriber, action, unsub);
        }

        public static WeakEventHandler<S, C, T1, T2> Make<S, C, T1, T2>(S source, C subscriber, Action<C, T1, T2> action, Action<S, Action<T1, T2>> unsub)
        {
            return new WeakEventHandler<S, C, T1, T2>(source, subscriber, action, unsub);
        }

        public static WeakEventHandler<S, C, T1, T2, T3> Make<S, C, T1, T2, T3>(S source, C subscriber, Action<C, T1, T2, T3> action, Action<S, Action<T1, T2, T3>> unsub)
        {
            return new WeakEventHandler<S, C, T1, T2, T3>(source, subscriber, action, unsub);
        }
    }
}
