/*
 * Holds one instance of T for each closed type, built with its parameterless constructor when that
 * type is initialised.
 */
namespace Evtero.Utils
{
    public static class StaticSingleton<T>
        where T : new()
    {
        public static readonly T Instance = new T();
    }
}
