using System;

namespace Core.Events
{
    /// <summary>
    /// A platform's set of event sources, disposed with it.
    /// </summary>
    public abstract class EventAggregatorBase : IDisposable
    {
        public abstract void Dispose();
    }
}
