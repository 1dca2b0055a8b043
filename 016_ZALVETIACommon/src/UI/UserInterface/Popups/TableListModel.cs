/*
 * Presents a flat list as a table with a fixed number of items per row. A cell's position in the
 * list is row times items per row plus column. The row count rounds up, so the last row can be
 * partial, and Data returns null for its empty cells. Invalidate overloads report a change for a
 * single cell. Update swaps in a new list and invalidates through the base class.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Evtero.MVC;
using Index = Evtero.MVC.Index;

namespace ZALVETIA.Common.UI.UserInterface.Popups
{
    public class TableListModel<T> : AbstractTableModel, IEnumerable<T>
    {
        /// <summary>
        /// Not readonly because Update replaces it. The List constructor keeps the caller's
        /// instance, while the array constructor copies the array with ToList.
        /// </summary>
        private List<T> _dataList;

        /// <summary>
        /// Divisor in RowsCount and in the index math, so a value of 0 throws DivideByZeroException
        /// there.
        /// </summary>
        private readonly int _itemsPerRow;

        public TableListModel(List<T> dataList, int itemsPerRow)
        {
            _dataList = dataList;
            _itemsPerRow = itemsPerRow;
        }

        public TableListModel(T[] dataList, int itemsPerRow) 
            : this(dataList.ToList(), itemsPerRow)
        {
        }

        public override int RowsCount
        {
            get
            {
                // For example, 7 items at 3 per row give 2 full rows plus a remainder of 1, so
                // there are 3 rows.
                var count = _dataList.Count / _itemsPerRow;
                if (_dataList.Count % _itemsPerRow > 0)
                    return count + 1;

                return count;
            }
        }

        public override int ColumnsCount => _itemsPerRow;

        private int GetLinearIndex(Index index)
        {
            // For example, row 2, column 1 at 3 per row gives 2 * 3 + 1 = 7.
            return index.Row * _itemsPerRow + index.Column;
        }

        public override Type TypeRole(Index index)
        {
            var linearIndex = GetLinearIndex(index);

            // A cell past the end has no type. A null item also gives null through the ?. below.
            if (linearIndex >= _dataList.Count)
                return null;

            var item = _dataList[linearIndex];

            return item?.GetType();
        }

        public void Invalidate(Index index)
        {
            OnDataChanged(index, index);
        }

        /// <summary>
        /// Looks for the first item equal under the default comparer. If none is found, the method
        /// returns without raising a change.
        /// </summary>
        public void Invalidate(T item)
        {
            var itemIndex = -1;

            for (int i = 0; i < _dataList.Count; i++)
            {
                var element = _dataList[i];

                if (EqualityComparer<T>.Default.Equals(item, element))
                {
                    itemIndex = i;
                    break;
                }
            }

            if (itemIndex < 0)
                return;

            // Converts the list position back into a cell. For example, position 7 with 3 columns
            // gives row 2, column 1.
            var index = Index(itemIndex / ColumnsCount, itemIndex % ColumnsCount);
            OnDataChanged(index, index);
        }

        public void Update(List<T> data)
        {
            _dataList = data;
            // The base prefix picks the AbstractTableModel overload. Without it, a T of int would
            // bind to Invalidate(T) declared here.
            base.Invalidate(0);
        }

        protected override bool DoRemoveRows(int row, int count)
        {
            for (var i = 0; i < count; ++i)
            {
                // Each pass removes the row starting at the same offset, because the rows after it
                // shift up. The count is clamped for a partial last row. For example, with 7 items
                // at 3 per row, removing row 2 calls RemoveRange(6, 1).
                _dataList.RemoveRange(row * _itemsPerRow, Math.Min(_itemsPerRow, _dataList.Count - row * _itemsPerRow));
            }

            return true;
        }

        public override object Data(Index index)
        {
            // The column is checked before the linear index is computed, so an out-of-range column
            // throws instead of reading a neighbouring row.
            if (index.Column < 0 || index.Column >= ColumnsCount)
                throw new InvalidOperationException("Invalid column requested");

            var linearIndex = GetLinearIndex(index);
            // Only empty cells in the partial last row and negative positions return null. For
            // example, with 7 items at 3 per row, cell (2, 2) is position 8 and returns null.
            // Positions further past the end reach the list indexer and throw.
            if ((linearIndex >= _dataList.Count && linearIndex < _dataList.Count + _itemsPerRow) || linearIndex < 0)
                return null;
            

            return _dataList[linearIndex];
        }

        public override Index Index(int row, int column)
        {
            return new Index(this, row, column);
        }

        public IEnumerator<T> GetEnumerator()
        {
            // Enumerates whichever list is current, so a list swapped in by Update is included.
            return _dataList.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
