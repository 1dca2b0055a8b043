using System;
using System.Collections.Generic;
using Evtero.MVC;
using Index = Evtero.MVC.Index;

namespace Slots.Common.Models
{
    /// <summary>
    /// Binds a scroll view's cells to views: Bind names the view type that shows each data type,
    /// RegisterViewFactory how a view is made for a cell. Each cell gets the view its factory gives
    /// for its index (views are not pooled across cells).
    /// </summary>
    public class DataViewByIndexBinding : DataViewBinding
    {
        private readonly Dictionary<Type, Type> _viewTypes = new Dictionary<Type, Type>();
        private readonly Dictionary<Type, Action<IScrollItem, object>> _setters = new Dictionary<Type, Action<IScrollItem, object>>();
        private readonly Dictionary<Type, Func<Index, IScrollItem>> _factories = new Dictionary<Type, Func<Index, IScrollItem>>();
        private Index _currentIndex;

        public void Bind<TData, TView>() where TView : IDataView<TData>
        {
            _viewTypes[typeof(TData)] = typeof(TView);
            _setters[typeof(TView)] = (view, data) => ((TView)view).SetData((TData)data);
        }

        public void RegisterViewFactory<TView>(Func<Index, IScrollItem> factory)
        {
            _factories[typeof(TView)] = factory;
        }

        /// <summary>
        /// As above, with a factory that gives the view by its own type (a scroll item as well).
        /// </summary>
        public void RegisterViewFactory<TView>(Func<Index, TView> factory) where TView : class
        {
            _factories[typeof(TView)] = index => (IScrollItem)factory(index);
        }

        protected override Type DataTypeToItemType(Type type, Index index)
        {
            _currentIndex = index;
            // A cell's view belongs to its index: no view made for one cell is handed to another.
            Cache.Clear();
            return FindViewType(type);
        }

        protected override IScrollItem CreateItemByType(Type type)
        {
            return _factories.TryGetValue(type, out Func<Index, IScrollItem> factory) ? factory(_currentIndex) : null;
        }

        protected override void SetDataInternal(IScrollItem item, Index index, object data, int role)
        {
            if (data != null && _viewTypes.TryGetValue(FindDataType(data.GetType()), out Type viewType)
                && _setters.TryGetValue(viewType, out Action<IScrollItem, object> setter))
            {
                setter(item, data);
            }
        }

        /// <summary>
        /// The view type bound to the data type or to the nearest of its bases.
        /// </summary>
        private Type FindViewType(Type dataType)
        {
            Type bound = FindDataType(dataType);
            return bound != null && _viewTypes.TryGetValue(bound, out Type viewType) ? viewType : null;
        }

        private Type FindDataType(Type dataType)
        {
            for (Type type = dataType; type != null; type = type.BaseType)
            {
                if (_viewTypes.ContainsKey(type))
                {
                    return type;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// Binds a scroll view's cells to views made by factories of their own (no index needed); the
    /// views are pooled by type and reused for other cells of the same data type.
    /// </summary>
    public class DataViewBindingEx : DataViewBinding
    {
        private readonly Dictionary<Type, Type> _viewTypes = new Dictionary<Type, Type>();
        private readonly Dictionary<Type, Action<IScrollItem, object>> _setters = new Dictionary<Type, Action<IScrollItem, object>>();
        private readonly Dictionary<Type, Func<IScrollItem>> _factories = new Dictionary<Type, Func<IScrollItem>>();

        public void Bind<TData, TView>() where TView : IDataView<TData>
        {
            _viewTypes[typeof(TData)] = typeof(TView);
            _setters[typeof(TView)] = (view, data) => ((TView)view).SetData((TData)data);
        }

        public void RegisterViewFactory<TView>(Func<TView> factory)
        {
            _factories[typeof(TView)] = () => (IScrollItem)factory();
        }

        protected override Type DataTypeToItemType(Type type, Index index)
        {
            return type != null && _viewTypes.TryGetValue(type, out Type viewType) ? viewType : null;
        }

        protected override IScrollItem CreateItemByType(Type type)
        {
            return _factories.TryGetValue(type, out Func<IScrollItem> factory) ? factory() : null;
        }

        protected override void SetDataInternal(IScrollItem item, Index index, object data, int role)
        {
            if (_setters.TryGetValue(item.GetType(), out Action<IScrollItem, object> setter))
            {
                setter(item, data);
            }
        }
    }
}
