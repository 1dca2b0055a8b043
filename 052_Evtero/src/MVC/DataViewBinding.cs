/*
 * Base for binding data objects to pooled scroll items. CreateItemContext maps the data's runtime
 * type to an item type through DataTypeToItemType. It then reuses a cached item of that type or
 * creates one, wraps it with the index, and fills it through SetData. CacheItemContext returns an
 * item to a per-type stack after undoing its draw-order offset. Initialize, Deinitialize and
 * Dispose act only on pooled items, not on items currently handed out.
 */
using System;
using System.Collections.Generic;


namespace Evtero.MVC
{
	public abstract class DataViewBinding : Disposable, IDataViewBinding
	{
		public event Action<IScrollItem, Size> ItemSizeChanged;


		protected DataViewBinding()
		{
			Cache = new Dictionary<Type, Stack<IScrollItem>>();
		}


		public virtual Size SizeHint(Index index, Type dataType)
		{
			return Size.Empty;
		}


		public ScrollItemContext CreateItemContext(Index index, object data)
		{
			// Null data passes a null type, so the subclass decides the item type for empty rows.
			// A null result yields a context with no item.
			var dataType = (data != null) ? data.GetType() : null;
			var itemType = DataTypeToItemType(dataType, index);

			var context = CreateContextByType(itemType, index);

			var scrollItem = context.ScrollItem;

			if (scrollItem != null)
			{
				SetData(index, scrollItem, data);
			}

			return context;
		}


		protected ScrollItemContext CreateContextByType(Type type, Index index)
		{
			IScrollItem item = null;

			if (type != null)
			{
				// Stacks make reuse last-in first-out; a new item is created only when the pool
				// for that type is empty.
				item = GetItemFromCache(type) ?? CreateItemByType(type);
			}

			return new ScrollItemContext(index, item);
		}


		public bool SetData(Index index, IScrollItem item, object data, int role = 0)
		{
			var isSet = false;

			if (item != null && data != null)
			{
				var dataType = data.GetType();

				// Exact type equality: an item whose type only derives from the mapped type is
				// rejected, and SetData returns false.
				if (item.GetType() == DataTypeToItemType(dataType, index))
				{
					SetDataInternal(item, index, data, role);

					isSet = true;
				}
			}

			return isSet;
		}


		public void CacheItemContext(ScrollItemContext context)
		{
			var item = context.ScrollItem;

			if (item != null)
			{
				// Shifts the item's views back by the order this context applied, so a pooled item
				// carries no leftover DrawOrder offset.
				context.SetOrder(0);

				var itemType = item.GetType();

				Stack<IScrollItem> poolStack;

				Cache.TryGetValue(itemType, out poolStack);

				if (poolStack == null)
				{
					poolStack = new Stack<IScrollItem>();
				}

				poolStack.Push(item);

				// Needed to store a newly created stack; for an existing one it reassigns the same
				// instance.
				Cache[itemType] = poolStack;
			}
		}


		protected IScrollItem GetItemFromCache(Type type)
		{
			IScrollItem scrollItem = null;

			Stack<IScrollItem> stack;

			Cache.TryGetValue(type, out stack);

			if (stack != null && stack.Count > 0)
			{
				scrollItem = stack.Pop();
			}

			return scrollItem;
		}


		protected void OnChangeContentSize(IScrollItem so, Size size)
		{
			if (ItemSizeChanged != null)
			{
				ItemSizeChanged(so, size);
			}
		}


		public void Initialize()
		{
			foreach (var scrollItemStack in Cache.Values)
			{
				foreach (var scrollItem in scrollItemStack)
				{
					for (var i = 0; i < scrollItem.Views.Count; i++)
					{
						scrollItem.Views[i].Initialize();
					}
				}
			}
		}


		public void Deinitialize()
		{
			foreach (var scrollItemStack in Cache.Values)
			{
				foreach (var scrollItem in scrollItemStack)
				{
					for (var i = 0; i < scrollItem.Views.Count; i++)
					{
						scrollItem.Views[i].Deinitialize();
					}
				}
			}
		}


		protected abstract Type DataTypeToItemType(Type type, Index index);

		protected abstract IScrollItem CreateItemByType(Type type);

		protected abstract void SetDataInternal(IScrollItem so, Index index, object data, int role);

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				foreach (var scrollItemStack in Cache.Values)
				{
					foreach (var scrollItem in scrollItemStack)
					{
						// Only pooled items are disposed here.
						scrollItem.Dispose();
					}
				}
			}
		}


		protected Dictionary<Type, Stack<IScrollItem>> Cache;
	}
}
