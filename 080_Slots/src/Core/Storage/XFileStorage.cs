namespace Core.Storage
{
    /// <summary>
    /// The storage that the program's files go to, set once at the start.
    /// </summary>
    public static class XFileStorage
    {
        public static IStorage Storage { get; private set; }

        public static void Initialize(IStorage storage)
        {
            Storage = storage;
        }
    }
}
