using System;
using System.Collections;
using System.Collections.Generic;
using Evtero.MVC;
using Index = Evtero.MVC.Index;
using ZALVETIA.Common.UI.UserInterface.Popups;

namespace Slots.Common.Items
{
    /// <summary>
    /// A one-column list model over a list of items: one row an item.
    /// </summary>
    public class SimpleListModel<T> : AbstractListModel, IEnumerable<T>
    {
        private readonly List<T> _items;

        public SimpleListModel(IEnumerable<T> items)
        {
            _items = items != null ? new List<T>(items) : new List<T>();
        }

        public override int RowsCount => _items.Count;

        public override Type TypeRole(Index index)
        {
            object data = Data(index);
            return data?.GetType();
        }

        public override object Data(Index index)
        {
            return index.Row >= 0 && index.Row < _items.Count ? _items[index.Row] : null;
        }

        /// <summary>
        /// The row of the item; Index.Invalid where the list does not hold it.
        /// </summary>
        public Index GetIndexByData(T item)
        {
            int row = _items.IndexOf(item);
            return row >= 0 ? Index(row, 0) : Evtero.MVC.Index.Invalid;
        }

        /// <summary>
        /// Puts the items in at the row (the rows from there move down).
        /// </summary>
        public void InsertRange(int row, IEnumerable<T> items)
        {
            var inserted = new List<T>(items);
            if (row < 0 || row > _items.Count || inserted.Count == 0)
            {
                return;
            }
            _items.InsertRange(row, inserted);
            OnRowsInserted(row, inserted.Count);
        }

        /// <summary>
        /// Takes the item's row out; nothing where the list does not hold it.
        /// </summary>
        public void RemoveData(T item)
        {
            int row = _items.IndexOf(item);
            if (row >= 0)
            {
                RemoveRows(row, 1);
            }
        }

        protected override bool DoRemoveRows(int startRow, int count)
        {
            _items.RemoveRange(startRow, count);
            return true;
        }

        public IEnumerator<T> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// A list laid out on rows of a fixed number of columns, the items wrapping to the next row.
    /// Removing rows takes out every item of them.
    /// </summary>
    public class WrapSimpleListModel<T> : TableListModel<T>
    {
        private readonly List<T> _items;
        private readonly int _columns;

        public WrapSimpleListModel(List<T> items, int columns)
            : base(items, columns)
        {
            _items = items;
            _columns = columns;
        }

        protected override bool DoRemoveRows(int startRow, int count)
        {
            int start = startRow * _columns;
            int end = Math.Min(_items.Count, (startRow + count) * _columns);
            if (start >= end)
            {
                return false;
            }
            _items.RemoveRange(start, end - start);
            return true;
        }
    }

    /// <summary>
    /// An item of a list with a checkbox: the item and whether it is checked.
    /// </summary>
    public class CheckboxItem<T>
    {
        public CheckboxItem(T data)
        {
            Data = data;
        }

        public T Data { get; }

        public bool IsChecked { get; set; }
    }
}
