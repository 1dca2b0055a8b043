/*
 * Lays out a grid of model cells, with two Section objects holding column widths and row heights.
 * Model insert and remove events keep the sections in step and call OnModelChanged. Once the view
 * is initialized, OnModelChanged reruns UpdateSeries to size Stretch rows and columns from the
 * binding's size hints. During a content pass, BeginUpdateContent, SetContentSize and
 * EndUpdateContent let cells grow Stretch sizes, and any change triggers Update, which resizes the
 * scrollable content. VisibleIndexes and the touch handlers map content positions back to cells.
 */
using System;
using System.Collections.Generic;
using Evtero.MVC;
using Index = Evtero.MVC.Index;
using Evtero.Utils;

namespace Evtero.Scene.V2.Widgets
{
	public class TableView : AbstractScrollView
	{
		/// <summary>
		/// Set when SetContentSize changes a size during the current pass.
		/// </summary>
		bool _isContentChanged;

		readonly Section _rowsInfo = new Section(),
		_columnsInfo = new Section();

		/// <summary>
		/// Rows and columns already met in the current content pass; BeginUpdateContent clears
		/// them.
		/// </summary>
		readonly HashSet<int> _passRows = new HashSet<int>(),
		_passColumns = new HashSet<int>();

		public TableView(Game game, IDataViewBinding binding = null)
			: base(game, binding)
		{
			DefaultColumnResizeMode = ResizeMode.Interactive;
			DefaultRowResizeMode = ResizeMode.Interactive;
		}

		#region SceneObject's methods
		protected override void OnInitialize()
		{
			// Sizes are computed before base initialization runs.
			UpdateSeries(DataModel, Binding);
			base.OnInitialize();
		}
		#endregion

		#region DataModel members
		public override IDataModel DataModel
		{
			get
			{
				return base.DataModel;
			}
			// Handlers move from the old model to the new one, so insert and remove events come
			// only from the current model.
			set
			{
				if (AbstractModel != null)
				{
					AbstractModel.ColumnsInserted -= OnColumnsInserted;
					AbstractModel.ColumnsRemoved -= OnColumnsRemoved;
					AbstractModel.RowsInserted -= OnRowsInserted;
					AbstractModel.RowsRemoved -= OnRowsRemoved;
				}

				base.DataModel = value;

				if (AbstractModel != null)
				{
					AbstractModel.ColumnsInserted += OnColumnsInserted;
					AbstractModel.ColumnsRemoved += OnColumnsRemoved;
					AbstractModel.RowsInserted += OnRowsInserted;
					AbstractModel.RowsRemoved += OnRowsRemoved;
				}
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && AbstractModel != null)
			{
				AbstractModel.ColumnsInserted -= OnColumnsInserted;
				AbstractModel.ColumnsRemoved -= OnColumnsRemoved;
				AbstractModel.RowsInserted -= OnRowsInserted;
				AbstractModel.RowsRemoved -= OnRowsRemoved;
			}
			base.Dispose(disposing);
		}
		#endregion

		#region View's properties
		public RectangleF VisualRect(int column, int row)
		{
			return new RectangleF(_columnsInfo.Offset(column),
								  _rowsInfo.Offset(row),
								  _columnsInfo.GetSize(column),
								  _rowsInfo.GetSize(row));
		}

		public override RectangleF VisualRect(Index index)
		{
			return VisualRect(index.Column, index.Row);
		}

		/// <summary>
		/// Walks cells from the column and row that Element returns for the content offset, clamped
		/// to the model's range, until the next cell would start past the viewport's right or
		/// bottom edge. Rectangles are in content coordinates: with 30-high rows, the first at 30,
		/// offset 45 and a viewport 100 high, rows at 30, 60, 90 and 120 are listed and the one at
		/// 150 is not.
		/// </summary>
		public override List<VisualIndex> VisibleIndexes()
		{
			var s = new List<VisualIndex>(50);
			var cCount = DataModel.ColumnsCount;
			var rCount = DataModel.RowsCount;

			int oX = (int)ContentOffset.X, oY = (int)ContentOffset.Y;
			int width = BoundingRect.Width, height = BoundingRect.Height;
			int fCol = MathHelper.Clamp(_columnsInfo.Element(oX), 0, cCount - 1),
			fRow = MathHelper.Clamp(_rowsInfo.Element(oY), 0, rCount - 1);

			int uRow = fRow;
			var rect = VisualRect(fCol, fRow);
			for (float oy = rect.Y; oy < oY + height && uRow < rCount; uRow++)
			{
				int uCol = fCol;
				int rowHeight = _rowsInfo.GetSize(uRow);
				for (float ox = rect.X; ox < oX + width && uCol < cCount; uCol++)
				{
					int colWidth = _columnsInfo.GetSize(uCol);
					Index index = DataModel.Index(uRow, uCol);
					s.Add(new VisualIndex(index, new RectangleF(ox, oy, colWidth, rowHeight)));
					ox += colWidth;
				}
				oy += rowHeight;
			}
			return s;
		}
		#endregion

		#region Table view's properties
		public int DefaultColumnWidth
		{
			get { return _columnsInfo.DefaultSize; }
			set { _columnsInfo.DefaultSize = value; }
		}

		public int DefaultRowHeight
		{
			get { return _rowsInfo.DefaultSize; }
			set { _rowsInfo.DefaultSize = value; }
		}

		public ResizeMode DefaultColumnResizeMode
		{
			get { return _columnsInfo.DefaultResizeMode; }
			set { _columnsInfo.DefaultResizeMode = value; }
		}

		public ResizeMode DefaultRowResizeMode
		{
			get { return _rowsInfo.DefaultResizeMode; }
			set { _rowsInfo.DefaultResizeMode = value; }
		}

		public int ColumnWidth(int column)
		{
			return _columnsInfo.GetSize(column);
		}

		public int RowHeight(int row)
		{
			return _rowsInfo.GetSize(row);
		}

		/// <summary>
		/// Size setters always relayout; the resize-mode setters below relayout only when the mode
		/// changes.
		/// </summary>
		public void SetColumnWidth(int column, int width)
		{
			_columnsInfo.SetSize(column, width);
			Update();
		}

		public void SetRowHeight(int row, int height)
		{
			_rowsInfo.SetSize(row, height);
			Update();
		}

		public ResizeMode ColumnResizeMode(int column)
		{
			return _columnsInfo.GetResizeMode(column);
		}

		public ResizeMode RowResizeMode(int row)
		{
			return _rowsInfo.GetResizeMode(row);
		}

		public void SetColumnResizeMode(int column, ResizeMode mode)
		{
			if (mode != _columnsInfo.GetResizeMode(column))
			{
				_columnsInfo.SetResizeMode(column, mode);
				Update();
			}
		}

		public void SetRowResizeMode(int row, ResizeMode mode)
		{
			if (mode != _rowsInfo.GetResizeMode(row))
			{
				_rowsInfo.SetResizeMode(row, mode);
				Update();
			}
		}

		/// <summary>
		/// For each cell in a Stretch row or column, takes the binding's size hint, or the default
		/// width and height when the hint is empty. It keeps the largest height per Stretch row and
		/// the largest width per Stretch column. Only positive results are applied, so other rows
		/// and columns keep their sizes, and without a binding only the counts are set.
		/// </summary>
		void UpdateSeries(IDataModel model, IDataViewBinding binding)
		{
			if (model != null)
			{
				_rowsInfo.Count = model.RowsCount;
				_columnsInfo.Count = model.ColumnsCount;
				if (binding != null)
				{
					var rHeight = new int[_rowsInfo.Count];
					var cWidth = new int[_columnsInfo.Count];

					for (int row = 0; row < _rowsInfo.Count; row++)
					{
						// hor marks a Stretch row and drives its height; ver marks a Stretch
						// column and drives its width.
						bool hor = _rowsInfo.GetResizeMode(row) == ResizeMode.Stretch;
						for (int column = 0; column < _columnsInfo.Count; column++)
						{
							bool ver = _columnsInfo.GetResizeMode(column) == ResizeMode.Stretch;
							if (ver || hor)
							{
								var index = model.Index(row, column);

								var gH = new Size(DefaultColumnWidth, DefaultRowHeight);
								var type = model.TypeRole(index);
								var sizeHint = binding.SizeHint(index, type);
								if (!Size.Equals(ref sizeHint, ref Size.Empty))
								{
									gH = sizeHint;
								}

								if (hor && gH.Height > rHeight[row])
								{
									rHeight[row] = gH.Height;
								}

								if (ver && gH.Width > cWidth[column])
								{
									cWidth[column] = gH.Width;
								}
							}
						}
					}

					for (int i = 0; i < rHeight.Length; i++)
					{
						if (rHeight[i] > 0)
						{
							_rowsInfo.SetSize(i, rHeight[i]);
						}
					}

					for (int i = 0; i < cWidth.Length; i++)
					{
						if (cWidth[i] > 0)
						{
							_columnsInfo.SetSize(i, cWidth[i]);
						}
					}
				}
			}
		}

		public int ColumnAt(int x)
		{
			return _columnsInfo.Element(x);
		}

		public int RowAt(int y)
		{
			return _rowsInfo.Element(y);
		}
		#endregion

		#region Protected's method
		/// <summary>
		/// Before initialization OnInitialize does the measuring, so this reruns it only on a live
		/// view.
		/// </summary>
		protected override void OnBindingChanged()
		{
			if (IsInitialized)
			{
				UpdateSeries(DataModel, Binding);
			}
			base.OnBindingChanged();
		}

		protected override void OnModelChanged()
		{
			if (IsInitialized)
			{
				UpdateSeries(DataModel, Binding);
			}
			base.OnModelChanged();
		}

		/// <summary>
		/// The section shifts by count at startRow, then OnModelChanged remeasures from the model.
		/// </summary>
		protected void OnRowsInserted(int startRow, int count)
		{
			_rowsInfo.Insert(startRow, count);
			UpdateAfterRowInsert();
			OnModelChanged();
		}

		protected void OnColumnsInserted(int startColumn, int count)
		{
			_columnsInfo.Insert(startColumn, count);
			UpdateAfterColumnInsert();
			OnModelChanged();
		}

		protected void OnRowsRemoved(int startRow, int count)
		{
			_rowsInfo.Remove(startRow, count);
			UpdateAfterRowRemove();
			OnModelChanged();
		}

		protected void OnColumnsRemoved(int startColumn, int count)
		{
			_columnsInfo.Remove(startColumn, count);
			UpdateAfterColumnRemove();
			OnModelChanged();
		}

		/// <summary>
		/// Rows arriving in a model with no columns still give the column section one entry; the
		/// remove helpers below clear the other section once an axis of the model is empty.
		/// </summary>
		protected void UpdateAfterRowInsert()
		{
			if (AbstractModel.ColumnsCount == 0)
			{
				_columnsInfo.Insert(0, 1);
			}
		}

		protected void UpdateAfterColumnInsert()
		{
			if (AbstractModel.RowsCount == 0)
			{
				_rowsInfo.Insert(0, 1);
			}
		}

		protected void UpdateAfterRowRemove()
		{
			if (AbstractModel.RowsCount == 0)
			{
				_columnsInfo.Clear();
			}
		}

		protected void UpdateAfterColumnRemove()
		{
			if (AbstractModel.ColumnsCount == 0)
			{
				_rowsInfo.Clear();
			}
		}

		/// <summary>
		/// Does nothing before initialization; geometry is updated first, then a forced content
		/// update runs.
		/// </summary>
		protected void Update()
		{
			if (IsInitialized)
			{
				UpdateGeometry();
				UpdateContent(true);
			}
		}

		/// <summary>
		/// Content size is the sum of all column widths and row heights, reassigned only when it
		/// differs.
		/// </summary>
		protected override void UpdateGeometry()
		{
			int width = _columnsInfo.Length();
			int height = _rowsInfo.Length();
			if (ContentSize.Width != width || ContentSize.Height != height)
			{
				ContentSize = new Rectangle(0, 0, width, height);
			}
		}

		protected override void SetContentSize(Size size, Index index)
		{
			int column = index.Column, row = index.Row;
			// Only Stretch columns and rows take the measured size. The first cell of a pass sets
			// it and later cells only grow it, so the largest cell wins. The flag is set only on an
			// actual change, and EndUpdateContent then runs one Update.
			if (_columnsInfo.GetResizeMode(column) == ResizeMode.Stretch &
				(_passColumns.Add(column) ? _columnsInfo.GetSize(column) != size.Width : _columnsInfo.GetSize(column) < size.Width))
			{
				_isContentChanged = true;
				_columnsInfo.SetSize(column, size.Width);
			}

			// The single & evaluates both sides, so rows and columns are recorded in the pass sets
			// even when they are not Stretch.
			if (_rowsInfo.GetResizeMode(row) == ResizeMode.Stretch &
				(_passRows.Add(row) ? _rowsInfo.GetSize(row) != size.Height : _rowsInfo.GetSize(row) < size.Height))
			{
				_isContentChanged = true;
				_rowsInfo.SetSize(row, size.Height);
			}
		}

		/// <summary>
		/// Starts a measuring pass in which the first cell of each row or column may set its size
		/// to any value.
		/// </summary>
		protected override void BeginUpdateContent()
		{
			_isContentChanged = false;
			_passRows.Clear();
			_passColumns.Clear();
		}

		/// <summary>
		/// At most one Update per pass, and only when a size changed.
		/// </summary>
		protected override void EndUpdateContent()
		{
			if (_isContentChanged)
			{
				Update();
			}
		}

		/// <summary>
		/// The point is local to the viewport, so the content offset is added before the column and
		/// row lookup; an index the model reports as invalid is ignored.
		/// </summary>
		protected override void OnPointTouch(Vector2D point)
		{
			int col = ColumnAt((int)point.X + (int)ContentOffset.X);
			int row = RowAt((int)point.Y + (int)ContentOffset.Y);

			if (AbstractModel != null)
			{
				var index = AbstractModel.Index(row, col);
				if (index.IsValid)
				{
					DoIndexTouch(index);
				}
			}
		}

		protected override void OnPointTouchUp(Vector2D point)
		{
			int col = ColumnAt((int)point.X + (int)ContentOffset.X);
			int row = RowAt((int)point.Y + (int)ContentOffset.Y);

			if (AbstractModel != null)
			{
				var index = AbstractModel.Index(row, col);
				if (index.IsValid)
				{
					DoIndexTouchUp(index);
				}
			}
		}
		#endregion
	}
}
