namespace Slots.Common.Models
{
    /// <summary>
    /// A view that shows one model of type T; whoever holds the views disposes them.
    /// </summary>
    public interface IDataView<in T> : System.IDisposable
    {
        void SetData(T model);
    }
}
