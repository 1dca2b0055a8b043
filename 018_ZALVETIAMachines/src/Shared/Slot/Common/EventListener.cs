using System;

namespace ZALVETIA.Machines.Shared.Slot.Common
{
    /// <summary>
    /// Hears an event of a source (how to join and leave it given by its user) and tells it on through OnEvent while a
    /// condition holds: started by StartListenWhile, it leaves the source at the first event heard once the condition
    /// no longer holds.
    /// </summary>
    public class EventListener<TSource, T> : IEventListener<T>
    {
        private readonly TSource _source;
        private Action<TSource, Action<T>> _subscribe;
        private Action<TSource, Action<T>> _unsubscribe;
        private ICondition _condition;
        private bool _isListening;

        public event Action<T> OnEvent;

        public EventListener(TSource source)
        {
            _source = source;
        }

        public void Subscribe(Action<TSource, Action<T>> subscribe)
        {
            _subscribe = subscribe;
        }

        public void Unsubscribe(Action<TSource, Action<T>> unsubscribe)
        {
            _unsubscribe = unsubscribe;
        }

        public void StartListenWhile(ICondition condition)
        {
            _condition = condition;
            if (_isListening)
            {
                return;
            }
            _isListening = true;
            _subscribe(_source, Handle);
        }

        private void Handle(T value)
        {
            if (!_condition.IsSatisfied())
            {
                _isListening = false;
                _unsubscribe(_source, Handle);
                return;
            }
            OnEvent?.Invoke(value);
        }
    }
}
