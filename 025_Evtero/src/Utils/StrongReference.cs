/*
 * Wraps a ReferenceObject so that each StrongReference owns exactly one count on it. Constructing
 * from a value creates the object with its initial count; constructing from an existing object, as
 * Clone does, adds one. Disposing releases that count under a lock on the shared object, the same
 * lock WeakReference takes before upgrading.
 */
namespace Evtero.Utils
{
    public static class StrongReference
    {
        public static StrongReference<T> Make<T>(T value) where T: class
        {
            return new StrongReference<T>(value);
        }
    }
    public class StrongReference<T> : Disposable where T : class
    {
        private readonly ReferenceObject<T> _reference;

        public StrongReference(T value)
        {
            _reference = new ReferenceObject<T>(value);
        }

        public StrongReference(ReferenceObject<T> reference)
        {
            // Once the last count has been released, AddReference throws here, so cloning a fully
            // released reference fails.
            reference.AddReference();
            _reference = reference;
        }

        public T Value => _reference.Value;

        public StrongReference<T> Clone
        {
            get
            {
                lock (_reference)
                {
                    return new StrongReference<T>(_reference);
                }
            }
        }

        public WeakReference<T> WeakReference => new WeakReference<T>(_reference);

        protected override void Dispose(bool disposing)
        {
            lock (_reference)
            {
                _reference.Release();
            }
        }
        
        public static bool operator true(StrongReference<T> reference)
        {
            return reference != null;
        }

        public static bool operator false(StrongReference<T> reference)
        {
            return reference == null;
        }
    }
}
