/*
 * Records items taken from a pool under a lock, tags each with a running number, and checks at
 * dispose time that every item was handed back. All three methods carry Conditional("DEBUG"), so
 * calls compiled without DEBUG are dropped and nothing is tracked or checked.
 */
using Evtero.Exceptions;
using System.Collections.Generic;
using System.Diagnostics;

namespace Evtero.Utils
{
    internal class ConcurrentPoolTracker<T>
    {
        private readonly Dictionary<T, string> _tracked = new Dictionary<T, string>();
        private int _counter;
        
        [Conditional("DEBUG")]
        public void Add(T item)
        {
            lock (_tracked)
            {
                _counter++;
                var desc = "( " + _counter + " )";
                // Dictionary.Add throws when the key is already present, so adding the same item
                // twice without a Remove in between fails.
                _tracked.Add(item, desc);
            }
        }

        [Conditional("DEBUG")]
        public void Remove(T item)
        {
            lock (_tracked)
            {
                _tracked.Remove(item);
            }
        }

        [Conditional("DEBUG")]
        public void VerifyDispose()
        {
            if (_tracked.Count > 0)
            {
                throw new EvteroDisposeLeakException("on dispose must not contain objects");
            }
        }
    }
}
