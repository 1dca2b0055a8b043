namespace Slots.Common.Models
{
    /// <summary>
    /// A view that shows one model of type T.
    /// </summary>
    public interface IDataView<in T>
    {
        void SetData(T model);
    }
}
