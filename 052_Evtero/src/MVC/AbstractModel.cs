/*
 * Base for row-and-column data models. The public insert and remove methods check the position
 * against the current counts, clamp removal counts to the end, call the matching protected Do*
 * hook that a subclass overrides, and raise the matching event only when that hook returns true.
 * The default hooks return false, so a subclass that overrides none of them stays fixed in size
 * and raises no structural events. DataByRole routes the type and order roles to the virtual
 * TypeRole and OrderRole, and returns default for any other role.
 */
using System;

namespace Evtero.MVC
{
	public abstract class AbstractModel: IDataModel
	{
		public abstract int RowsCount { get; }
		public abstract int ColumnsCount { get; }

		public event Action<Index, Index, int> DataChanged;
		public event Action<int, int> ColumnsInserted;
		public event Action<int, int> ColumnsRemoved;
		public event Action<int, int> RowsInserted;
		public event Action<int, int> RowsRemoved;

		/// <summary>
		/// Bounds check used by the Index overrides; the counts are read on each call, so the
		/// result follows any size change.
		/// </summary>
		public bool HasIndex(int row, int column)
		{
			return row >= 0 && column >= 0 && row < RowsCount && column < ColumnsCount;
		}

		/// <summary>
		/// The right-bottom index is built from RowsCount and ColumnsCount, one past the last row
		/// and column, and goes straight to new Index because Index would return Index.Invalid for
		/// it.
		/// </summary>
		public void Invalidate(int role = ModelRoles.Data)
		{
			OnDataChanged(new Index(this, 0, 0), new Index(this, RowsCount, ColumnsCount), role);
		}

		public bool InsertRow(int row)
		{
			return InsertRows(row, 1);
		}

		public bool RemoveRow(int row)
		{
			return RemoveRows(row, 1);
		}

		public bool InsertColumn(int column)
		{
			return InsertColumns(column, 1);
		}

		public bool RemoveColumn(int column)
		{
			return RemoveColumns(column, 1);
		}


		public bool InsertRows(int startRow, int count)
		{
			bool result = false;
			// startRow may equal RowsCount so rows can be appended at the end; count is passed on
			// as given.
			if (startRow >= 0 && startRow <= RowsCount)
			{
				result = DoInsertRows(startRow, count);
				if (result)
				{
					OnRowsInserted(startRow, count);
				}
			}
			return result;
		}

		public bool RemoveRows(int startRow, int count)
		{
			bool result = false;
			int rowsCount = RowsCount;
			if (startRow >= 0 && startRow < rowsCount)
			{
				// With 5 rows, startRow 3 and count 10 the count becomes 2, so the hook and
				// RowsRemoved both get the rows that exist.
				if(startRow + count > rowsCount)
				{
					count = rowsCount - startRow;
				}
				result = DoRemoveRows(startRow, count);
				if (result)
				{
					OnRowsRemoved(startRow, count);
				}
			}
			return result;
		}


		public bool InsertColumns(int startColumn, int count)
		{
			bool result = false;
			// Same rules as for rows: appending at ColumnsCount is allowed, and the event fires
			// only if the hook reports success.
			if (startColumn >= 0 && startColumn <= ColumnsCount)
			{
				result = DoInsertColumns(startColumn, count);
				if (result)
				{
					OnColumnsInserted(startColumn, count);
				}
			}
			return result;
		}


		public bool RemoveColumns(int startColumn, int count)
		{
			bool result = false;
			int columnsCount = ColumnsCount;
			if (startColumn >= 0 && startColumn < columnsCount)
			{
				if(startColumn + count > columnsCount)
				{
					count = columnsCount - startColumn;
				}
				result = DoRemoveColumns(startColumn, count);
				if (result)
				{
					OnColumnsRemoved(startColumn, count);
				}
			}
			return result;
		}


		/// <summary>
		/// A subclass that stores rows overrides this to change its storage and returns true; only
		/// a true result makes InsertRows raise RowsInserted.
		/// </summary>
		protected virtual bool DoInsertRows(int startRow, int count)
		{
			return false;
		}

		protected virtual bool DoRemoveRows(int startRow, int count)
		{
			return false;
		}

		protected virtual bool DoInsertColumns(int startColumn, int count)
		{
			return false;
		}

		protected virtual bool DoRemoveColumns(int startColumn, int count)
		{
			return false;
		}

		public virtual Type TypeRole(Index index)
		{
			return null;
		}

		public virtual int OrderRole(Index index)
		{
			return 0;
		}

		public virtual object DataByRole(Index index, int role)
		{
			return role switch
			{
				ModelRoles.Type => TypeRole(index),
				ModelRoles.Order => OrderRole(index),
				_ => default,
			};
		}

		public abstract object Data(Index index);

		public virtual bool SetData(Index index, object data)
		{
			return false;
		}

		public abstract Index Index(int row, int column);

		/// <summary>
		/// Builds an index bound to this model with no bounds check, so callers run HasIndex first.
		/// </summary>
		protected Index CreateIndex(int row, int column)
		{
			return new Index(this, row, column);
		}

		protected void OnColumnsInserted(int startColumn, int count)
		{
			ColumnsInserted?.Invoke(startColumn, count);
		}
		protected void OnColumnsRemoved(int startColumn, int count)
		{
			ColumnsRemoved?.Invoke(startColumn, count);
		}
		protected void OnRowsInserted(int startRow, int count)
		{
			RowsInserted?.Invoke(startRow, count);
		}
		protected void OnRowsRemoved(int startRow, int count)
		{
			RowsRemoved?.Invoke(startRow, count);
		}

		protected void OnDataChanged(Index leftTop, Index rightBottom, int role = ModelRoles.Data)
		{
			DataChanged?.Invoke(leftTop, rightBottom, role);
		}
	}
}
