/*
 * Declares the contract of a row-and-column data table: its size, its change events, insertion and
 * removal of rows and columns, and role-based reads and writes of cells addressed by Index.
 */
using System;

namespace Evtero.MVC
{
    /// <summary>
    /// A table of data that scroll views show: cells by Index, with change events the views
    /// follow. AbstractModel implements it.
    /// </summary>
    public interface IDataModel
    {
        int RowsCount { get; }
        int ColumnsCount { get; }

        event Action<Index, Index, int> DataChanged;
        event Action<int, int> ColumnsInserted;
        event Action<int, int> ColumnsRemoved;
        event Action<int, int> RowsInserted;
        event Action<int, int> RowsRemoved;

        bool HasIndex(int row, int column);
        /// <summary>
        /// The role defaults to ModelRoles.Data, which is 0; ModelRoles also defines Type (1) and
        /// Order (2).
        /// </summary>
        void Invalidate(int role = ModelRoles.Data);
        bool InsertRow(int row);
        bool RemoveRow(int row);
        bool InsertColumn(int column);
        bool RemoveColumn(int column);
        bool InsertRows(int startRow, int count);
        bool RemoveRows(int startRow, int count);
        bool InsertColumns(int startColumn, int count);
        bool RemoveColumns(int startColumn, int count);

        Type TypeRole(Index index);
        int OrderRole(Index index);
        object DataByRole(Index index, int role);
        object Data(Index index);
        bool SetData(Index index, object data);
        Index Index(int row, int column);
    }
}
