/*
 * Stores a boolean as an int, 1 for true and 0 for false, so the int-backed base class can read
 * and swap it atomically.
 */
namespace Nucleus.Threading.Atomic
{
    public class AtomicBoolean : IntBackedAtomic<bool>
    {
        public AtomicBoolean(bool value = false) : base(value, ToInt, ToBoolean)
        {
        }

        private static bool ToBoolean(int value)
        {
            return value == 1;
        }

        private static int ToInt(bool value)
        {
            return value ? 1 : 0;
        }
    }
}
