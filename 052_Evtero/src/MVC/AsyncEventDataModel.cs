/*
 * Wraps an IDataModel so that its change events are re-raised by posting each one to an
 * AssignSyncContext instance, while every other member calls straight through to the wrapped model
 * on the caller's thread. Index values it hands out, from Index and in DataChanged, are rebuilt
 * with this wrapper as their model, keeping the wrapped model's row and column. The constructor
 * subscribes to all five events of the wrapped model, and Dispose removes those same handlers;
 * AssignSyncContext forwards to the context's AssignContext.
 */
using System;
using Evtero.Threading;
using Evtero.Utils;

namespace Evtero.MVC
{
	public static class AsyncEventDataModel
	{
		/// <summary>
		/// Lets the type argument be inferred from the model passed in.
		/// </summary>
		public static AsyncEventDataModel<U> FromDataModel<U>(U model) where U: class, IDataModel
		{
			return new AsyncEventDataModel<U>(model);
		}
	}
	public sealed class AsyncEventDataModel<T>: Disposable, IDataModel
		where T: class, IDataModel
	{
		readonly AssignSyncContext _context;

		public readonly T DataModel;

		public AsyncEventDataModel(T model)
		{
			_context = new AssignSyncContext();

			DataModel = model;
			DataModel.ColumnsInserted += _model_ColumnsInserted;
			DataModel.ColumnsRemoved += _model_ColumnsRemoved;
			DataModel.RowsInserted += _model_RowsInserted;
			DataModel.RowsRemoved += _model_RowsRemoved;
			DataModel.DataChanged += _model_DataChanged;
		}

		private void _model_DataChanged(Index leftTop, Index rightBottom, int role)
		{
			// The indices are rebuilt now, on the thread that raised the event, and captured by
			// the posted callback, so handlers later receive this wrapper as the model with the
			// row and column of that moment.
			var ownLeftTop = new Index(this, leftTop.Row, leftTop.Column);
			var ownRightBottom = new Index(this, rightBottom.Row, rightBottom.Column);
			_context.Post(s => DataChanged?.Invoke(ownLeftTop, ownRightBottom, role), default);
		}

		private void _model_RowsRemoved(int startRow, int count)
		{
			// Each event's arguments are captured in their own closure, so every posted call
			// carries its own counts even if more events follow before it runs; the event field
			// itself is read only when the callback runs.
			_context.Post(s => RowsRemoved?.Invoke(startRow, count), default);
		}

		private void _model_RowsInserted(int startRow, int count)
		{
			_context.Post(s => RowsInserted?.Invoke(startRow, count), default);
		}

		private void _model_ColumnsRemoved(int startColumn, int count)
		{
			_context.Post(s => ColumnsRemoved?.Invoke(startColumn, count), default);
		}

		private void _model_ColumnsInserted(int startColumn, int count)
		{
			_context.Post(s => ColumnsInserted?.Invoke(startColumn, count), default);
		}

		public void AssignSyncContext()
		{
			_context.AssignContext();
		}

		public int ColumnsCount => DataModel.ColumnsCount;
		public int RowsCount => DataModel.RowsCount;

		public event Action<int, int> ColumnsInserted;
		public event Action<int, int> ColumnsRemoved;
		public event Action<Index, Index, int> DataChanged;
		public event Action<int, int> RowsInserted;
		public event Action<int, int> RowsRemoved;

		/// <summary>
		/// The index is passed on unchanged, so an index made by this wrapper reaches the wrapped
		/// model with the wrapper as its model.
		/// </summary>
		public object Data(Index index)
		{
			return DataModel.Data(index);
		}

		public object DataByRole(Index index, int role)
		{
			return DataModel.DataByRole(index, role);
		}

		public bool HasIndex(int row, int column)
		{
			return DataModel.HasIndex(row, column);
		}

		public Index Index(int row, int column)
		{
			Index index = DataModel.Index(row, column);
			return new Index(this, index.Row, index.Column);
		}

		public bool InsertColumn(int column)
		{
			return DataModel.InsertColumn(column);
		}

		public bool InsertColumns(int startColumn, int count)
		{
			return DataModel.InsertColumns(startColumn, count);
		}

		public bool InsertRow(int row)
		{
			return DataModel.InsertRow(row);
		}

		public bool InsertRows(int startRow, int count)
		{
			return DataModel.InsertRows(startRow, count);
		}

		public void Invalidate(int role = 0)
		{
			DataModel.Invalidate(role);
		}

		public int OrderRole(Index index)
		{
			return DataModel.OrderRole(index);
		}

		public bool RemoveColumn(int column)
		{
			return DataModel.RemoveColumn(column);
		}

		public bool RemoveColumns(int startColumn, int count)
		{
			return DataModel.RemoveColumns(startColumn, count);
		}

		public bool RemoveRow(int row)
		{
			return DataModel.RemoveRow(row);
		}

		public bool RemoveRows(int startRow, int count)
		{
			return DataModel.RemoveRows(startRow, count);
		}

		public bool SetData(Index index, object data)
		{
			return DataModel.SetData(index, data);
		}

		public Type TypeRole(Index index)
		{
			return DataModel.TypeRole(index);
		}

		/// <summary>
		/// Disposes the wrapped model as well, if it is disposable; the event handlers are
		/// unsubscribed from the model.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				DataModel.ColumnsInserted -= _model_ColumnsInserted;
				DataModel.ColumnsRemoved -= _model_ColumnsRemoved;
				DataModel.RowsInserted -= _model_RowsInserted;
				DataModel.RowsRemoved -= _model_RowsRemoved;
				DataModel.DataChanged -= _model_DataChanged;
				(DataModel as IDisposable)?.Dispose();
			}
		}
	}
}
