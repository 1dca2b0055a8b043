/*
 * A type that returns a copy of itself, required of resources.
 */
namespace RemoteResources
{
    public interface ICanClone<T>
    {
        T Clone();
    }
}
