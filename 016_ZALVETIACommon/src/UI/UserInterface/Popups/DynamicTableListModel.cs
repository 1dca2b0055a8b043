/*
 * Extends TableListModel so items can be added and removed at runtime. It keeps the same list
 * instance as the base class, so a mutation here is seen by the base's Data and RowsCount until a
 * base Update swaps in another list. Insertions change the list before the row notification.
 * Removals leave the list change to DoRemoveRows, which the row-removal call reaches.
 */
using System;
using System.Collections.Generic;
using Evtero.MVC;
using Evtero.Scene.V2;

namespace ZALVETIA.Common.UI.UserInterface.Popups
{
    public class DynamicTableListModel<T> : TableListModel<T>
    {
        private readonly List<T> _dataList;

        public DynamicTableListModel(List<T> dataList, int itemsPerRow = 1) : base(dataList, itemsPerRow)
        {
            _dataList = dataList;
        }

        public void Add(T item)
        {
            _dataList.Add(item);
            InsertRow(RowsCount);
        }

        public void Remove(T item)
        {
            var index = _dataList.IndexOf(item);
            RemoveRow(index);
        }

        public void RemoveAt(int index)
        {
            RemoveRow(index);
        }

        public void AddAt(int index, T item)
        {
            _dataList.Insert(index, item);
            InsertRow(index);
        }

        public int IndexOf(T item)
        {
            return _dataList.IndexOf(item);
        }

        /// <summary>
        /// Returns true without touching the list because Add and AddAt have already inserted into
        /// _dataList before calling InsertRow.
        /// </summary>
        protected override bool DoInsertRows(int startRow, int count)
        {
            return true;
        }

        /// <summary>
        /// Removes count items starting at startRow, treating the row as an item index. Repeating
        /// RemoveAt at the same position works because each removal shifts later items down.
        /// </summary>
        protected override bool DoRemoveRows(int startRow, int count)
        {
            for (var i = 0; i < count; ++i)
            {
                _dataList.RemoveAt(startRow);
            }

            return true;
        }
    }
}
