using System;
using Evtero.MVC;
using Index = Evtero.MVC.Index;

namespace Slots.Common.Screen
{
    /// <summary>
    /// Binds every cell of one data type to one kind of view: views are made by CreateSceneItem,
    /// pooled, and filled by SetDataOverride.
    /// </summary>
    public abstract class SimpleDataViewBinding<TView, TData> : DataViewBinding where TView : IScrollItem
    {
        protected abstract TView CreateSceneItem();

        protected abstract void SetDataOverride(TView view, TData data, Index index);

        protected override Type DataTypeToItemType(Type type, Index index)
        {
            return type != null && typeof(TData).IsAssignableFrom(type) ? typeof(TView) : null;
        }

        protected override IScrollItem CreateItemByType(Type type)
        {
            return CreateSceneItem();
        }

        protected override void SetDataInternal(IScrollItem item, Index index, object data, int role)
        {
            SetDataOverride((TView)item, (TData)data, index);
        }
    }
}
