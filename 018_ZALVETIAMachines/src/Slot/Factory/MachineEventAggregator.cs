using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Slots.Common;

namespace ZALVETIA.Machines.Slot.Factory
{
    /// <summary>
    /// The host's event aggregator as one machine takes it (its game, its builder and its parts): the listeners they add
    /// and leave on it (some from their construction or their load, as a machine closed before it has loaded never tears
    /// them down) are let go as the machine goes (its game's Dispose).
    /// </summary>
    internal sealed class MachineEventAggregator : IEventAggregator, IDisposable
    {
        private readonly IEventAggregator _aggregator;
        private readonly List<object> _listeners = new List<object>();

        public MachineEventAggregator(IEventAggregator aggregator)
        {
            _aggregator = aggregator;
        }

        public void AddListener(object listener)
        {
            _aggregator.AddListener(listener);
            lock (_listeners)
            {
                _listeners.Add(listener);
            }
        }

        public void RemoveListener(object listener)
        {
            _aggregator.RemoveListener(listener);
            lock (_listeners)
            {
                _listeners.Remove(listener);
            }
        }

        public void SendMessage<T>(T message) => _aggregator.SendMessage(message);

        public void SendMessage<T>() where T : new() => _aggregator.SendMessage<T>();

        public Task SendMessageAsync<T>(T message) => _aggregator.SendMessageAsync(message);

        public Task SendMessageAsync<T>() where T : new() => _aggregator.SendMessageAsync<T>();

        public void Dispose()
        {
            lock (_listeners)
            {
                _listeners.ForEach(_aggregator.RemoveListener);
                _listeners.Clear();
            }
        }
    }
}
