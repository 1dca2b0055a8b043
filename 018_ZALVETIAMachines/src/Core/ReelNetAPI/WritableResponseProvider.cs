namespace ZALVETIA.Machines.Core.ReelNetAPI
{
    /// <summary>
    /// Keeps the last response written and the one before it.
    /// </summary>
    public class WritableResponseProvider<T> : IWritableResponseProvider<T> where T : class
    {
        public T Current { get; private set; }

        public T Previous { get; private set; }

        public void PushNext(T response)
        {
            Previous = Current;
            Current = response;
        }
    }
}
