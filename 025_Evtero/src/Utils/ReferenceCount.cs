/*
 * Counts the owners of a resource that starts with one owner, and calls the derived Dispose when
 * Release brings the count to zero. Calls made after that throw: AddReference lifts 0 to 1, which
 * is below 2, and Release lowers 0 to -1. In both cases the count keeps its changed value.
 */
using System;

namespace Evtero.Utils
{
    public abstract class ReferenceCount
    {
        private int _referenceCount;

        protected ReferenceCount()
        {
            _referenceCount = 1;
        }

        protected abstract void Dispose();

        public int Count => _referenceCount;

        public void AddReference()
        {
            _referenceCount++;
            if (_referenceCount < 2)
            {
                throw new InvalidOperationException("addreference on reference == 0");
            }
        }

        public void Release()
        {
            _referenceCount--;
            if (_referenceCount == 0)
            {
                Dispose();
            }
            if (_referenceCount < 0)
            {
                throw new InvalidOperationException("release on reference == 0");
            }
              
        }
    }
}
