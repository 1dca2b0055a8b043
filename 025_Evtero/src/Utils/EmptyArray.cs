namespace Evtero.Utils
{
    /// <summary>
    /// One shared empty array per element type.
    /// </summary>
    public static class EmptyArray<T>
    {
        public static readonly T[] Instance = System.Array.Empty<T>();
    }
}
