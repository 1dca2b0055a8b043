/*
 * Contract for reading a value and swapping it, returning the previous value.
 */
namespace Nucleus.Threading.Atomic
{
    public interface IAtomicValue<T>
    {
        T GetValue();
        T Exchange(T newValue);
    }
}
