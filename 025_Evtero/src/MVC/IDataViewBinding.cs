using System;

namespace Evtero.MVC
{
    /// <summary>
    /// Makes and fills the views that show a model's cells; DataViewBinding implements it.
    /// </summary>
    public interface IDataViewBinding : IDisposable
    {
        event Action<IScrollItem, Size> ItemSizeChanged;

        Size SizeHint(Index index, Type dataType);
        ScrollItemContext CreateItemContext(Index index, object data);
        bool SetData(Index index, IScrollItem item, object data, int role = 0);
        void CacheItemContext(ScrollItemContext context);
        void Initialize();
        void Deinitialize();
    }
}
