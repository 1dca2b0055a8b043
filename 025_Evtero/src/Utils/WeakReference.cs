/*
 * Lets holders ask for a new StrongReference to a ReferenceObject without owning a count on it
 * themselves. The getter returns null once the count has dropped below 1, and it checks and adds
 * the count under the lock that StrongReference takes when it releases.
 */
using System;

namespace Evtero.Utils
{
    public class WeakReference<T> where T: class
    {
        private readonly ReferenceObject<T> _reference;

        public WeakReference(ReferenceObject<T> reference)
        {
            _reference = reference;
        }

        public StrongReference<T> StrongReference
        {

            get
            {
                lock (_reference)
                {
                    if (_reference.Count < 1)
                    {
                        return null;
                    }
                    return new StrongReference<T>(_reference);
                }
            }
        }
    }
}
