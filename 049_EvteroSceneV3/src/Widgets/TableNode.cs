/*
 * Scrollable grid view over a data model. Two Section objects hold per-row and per-column sizes,
 * offsets and resize modes, and every layout query (cell rectangle, hit test, visible cells) is
 * answered from them. Model events for inserted or removed rows and columns edit the sections and
 * then re-run sizing. Automatic rows and columns are sized from binding size hints at
 * initialization and on model changes, and again from sizes measured during each content update
 * pass. Changes made after initialization go through Update, which recomputes the content size and
 * refreshes content; before initialization they only edit the sections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Evtero.Components;
using Evtero.MVC;
using Index = Evtero.MVC.Index;
using Evtero.Utils;
using Evtero.Tools;

namespace Evtero.Scene.V3.Widgets
{
    public class TableNode : AbstractScrollItemNode
    {
        /// <summary>
        /// Row geometry: Offset, GetSize and Element map between a row index and a vertical content
        /// position.
        /// </summary>
        private readonly Section _rowsInfo = new Section();
        private readonly Section _columnsInfo = new Section();
        public new static readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());
        private bool _isContentChanged = false;
        /// <summary>
        /// Largest width reported per Automatic column during the current content pass, keyed by
        /// column index. It is emptied at the start and at the end of each pass.
        /// </summary>
        private readonly Dictionary<int, int> _passWidths = new Dictionary<int, int>();
        private readonly Dictionary<int, int> _passHeights = new Dictionary<int, int>();
        public override PropertyMap GetPropertyMap()
        {
            return PropertyMap;
        }
        protected static new PropertyMap RegisterProperties(PropertyMap map)
        {
            map.Register<TableNode, int>(
                    nameof(DefaultColumnWidth),
                    (o, v) => o.DefaultColumnWidth = v,
                    o => o.DefaultColumnWidth
                    );
            map.Register<TableNode, int>(
                    nameof(DefaultRowHeight),
                    (o, v) => o.DefaultRowHeight = v,
                    o => o.DefaultRowHeight
                    );
            // Resize modes are stored as int in the map and cast to and from ResizeMode.
            map.Register<TableNode, int>(
                    nameof(DefaultColumnResizeMode),
                    (o, v) => o.DefaultColumnResizeMode = (ResizeMode)v,
                    o => (int)o.DefaultColumnResizeMode
                    );
            map.Register<TableNode, int>(
                    nameof(DefaultRowResizeMode),
                    (o, v) => o.DefaultRowResizeMode = (ResizeMode)v,
                    o => (int)o.DefaultRowResizeMode
                    );
            return ScrollAreaNode.RegisterProperties(map);
        }
        public TableNode(Game game, IDataViewBinding binding = null, int capacity = 0) : base(game, binding, capacity)
        {
            // Both defaults start as Fixed, so no row or column is measured automatically until a
            // mode is changed.
            this.DefaultColumnResizeMode = ResizeMode.Fixed;
            this.DefaultRowResizeMode = ResizeMode.Fixed;
        }
        public override IDataModel DataModel
        {
            get => base.DataModel;
            set
            {
                // Handlers come off the current model before base.DataModel replaces it and go
                // onto whatever Model is afterward. Assigning the same model again therefore
                // leaves one subscription per handler, not two.
                if (Model != null)
                {
                    Model.ColumnsInserted -= OnColumnsInserted;
                    Model.ColumnsRemoved -= OnColumnsRemoved;
                    Model.RowsInserted -= OnRowsInserted;
                    Model.RowsRemoved -= OnRowsRemoved;
                }
                base.DataModel = value;
                if (Model != null)
                {
                    Model.ColumnsInserted += OnColumnsInserted;
                    Model.ColumnsRemoved += OnColumnsRemoved;
                    Model.RowsInserted += OnRowsInserted;
                    Model.RowsRemoved += OnRowsRemoved;
                }
            }
        }
        protected override void Dispose(bool disposing)
        {
            // Handlers are detached only on an explicit dispose, so the model's events stop
            // referencing this node.
            if (disposing && Model != null)
            {
                Model.ColumnsInserted -= OnColumnsInserted;
                Model.ColumnsRemoved -= OnColumnsRemoved;
                Model.RowsInserted -= OnRowsInserted;
                Model.RowsRemoved -= OnRowsRemoved;
            }
            base.Dispose(disposing);
        }
        protected override void OnInitialize()
        {
            // Rows and columns are sized here because OnBindingChanged and OnModelChanged skip
            // that step until the node is initialized.
            UpdateSeries(DataModel, Binding);
            base.OnInitialize();
        }
        protected override Task OnInitializeAsync()
        {
            UpdateSeries(DataModel, Binding);
            return base.OnInitializeAsync();
        }
        public RectangleF VisualRect(int column, int row)
        {
            // The rectangle is in content coordinates: offsets come from the sections and are not
            // shifted by ContentOffset.
            return new RectangleF(_columnsInfo.Offset(column), _rowsInfo.Offset(row), _columnsInfo.GetSize(column), _rowsInfo.GetSize(row));
        }
        public int ColumnVisualPos(int column) => _columnsInfo.Offset(column);
        public int RowVisualPos(int row) => _rowsInfo.Offset(row);
        public override RectangleF VisualRect(Index index)
        {
            return VisualRect(index.Column, index.Row);
        }
        public override IReadOnlyList<VisualIndex> VisibleIndexes()
        {
            var visualIndexes = new List<VisualIndex>(50);
            var columnsCount = DataModel.ColumnsCount;
            var rowsCount = DataModel.RowsCount;
            int contentOffX = (int)ContentOffset.X;
            int contentOffY = (int)ContentOffset.Y;
            int viewportWidth = ViewportSize.Width;
            int viewportHeight = ViewportSize.Height;
            // The first column and row are the ones at the content offset, clamped to valid
            // indexes. Rows continue while their top is above the viewport's bottom edge, and
            // columns while their left edge is before the viewport's right edge. Both start from
            // the first cell's own offset, so a partly scrolled-out first cell is included.
            // Example with 100-wide columns, offset X 150 and viewport width 200: if Element(150)
            // gives 1, x runs 100, 200, 300 and columns 1 to 3 are returned.
            int startCol = MathHelper.Clamp(_columnsInfo.Element(contentOffX), 0, columnsCount - 1);
            int startRow = MathHelper.Clamp(_rowsInfo.Element(contentOffY), 0, rowsCount - 1);
            var r = startRow;
            var offset = VisualRect(startCol, startRow).Location;
            for (var y = offset.Y; y < contentOffY + viewportHeight && r < rowsCount; r++)
            {
                int c = startCol;
                var h = _rowsInfo.GetSize(r);
                for (var x = offset.X; x < contentOffX + viewportWidth && c < columnsCount; c++)
                {
                    var w = _columnsInfo.GetSize(c);
                    // Index takes the row first, then the column.
                    var index = DataModel.Index(r, c);
                    visualIndexes.Add(new VisualIndex(index, new RectangleF(x, y, w, h)));
                    x += w;
                }
                y += h;
            }
            return visualIndexes;
        }
        public int DefaultColumnWidth
        {
            get => _columnsInfo.DefaultSize;
            set => _columnsInfo.DefaultSize = value;
        }
        public int DefaultRowHeight
        {
            get => _rowsInfo.DefaultSize;
            set => _rowsInfo.DefaultSize = value;
        }
        public ResizeMode DefaultColumnResizeMode
        {
            get => _columnsInfo.DefaultResizeMode;
            set => _columnsInfo.DefaultResizeMode = value;
        }
        public ResizeMode DefaultRowResizeMode
        {
            get => _rowsInfo.DefaultResizeMode;
            set => _rowsInfo.DefaultResizeMode = value;
        }
        public int ColumnWidth(int column) => _columnsInfo.GetSize(column);
        public int RowHeight(int row) => _rowsInfo.GetSize(row);
        public void SetColumnWidth(int column, int width)
        {
            _columnsInfo.SetSize(column, width);
            // Update does nothing before initialization, but the new width is still kept in the
            // section.
            Update();
        }
        public void SetRowHeight(int row, int height)
        {
            _rowsInfo.SetSize(row, height);
            Update();
        }
        public ResizeMode ColumnResizeMode(int column) => _columnsInfo.GetResizeMode(column);
        public ResizeMode RowResizeMode(int row) => _rowsInfo.GetResizeMode(row);
        public void SetColumnResizeMode(int column, ResizeMode mode)
        {
            // An unchanged mode skips the relayout.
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
        public void SetPadding(int top = 0, int right = 0, int bottom = 0, int left = 0)
        {
            // Left and right padding go to the column section, top and bottom to the row section.
            // Any omitted argument resets that side to zero.
            this._columnsInfo.PaddingStart = left;
            this._columnsInfo.PaddingEnd = right;
            this._rowsInfo.PaddingStart = top;
            this._rowsInfo.PaddingEnd = bottom;
            Update();
        }
        private void UpdateSeries(IDataModel model, IDataViewBinding binding)
        {
            // A null model leaves the sections as they are.
            if (model != null)
            {
                // Counts are set first so that the resize-mode lookups below address the current
                // rows and columns.
                _rowsInfo.Count = model.RowsCount;
                _columnsInfo.Count = model.ColumnsCount;
                // Without a binding, only the counts change.
                if (binding != null)
                {
                    int[] heights = new int[_rowsInfo.Count];
                    int[] widths = new int[_columnsInfo.Count];
                    for (int r = 0; r < _rowsInfo.Count; r++)
                    {
                        bool fitH = _rowsInfo.GetResizeMode(r) == ResizeMode.Automatic;
                        for (int c = 0; c < _columnsInfo.Count; c++)
                        {
                            bool fitW = _columnsInfo.GetResizeMode(c) == ResizeMode.Automatic;
                            // Only cells in an Automatic row or column are measured. A cell in an
                            // Automatic row and a Fixed column contributes only to the row height.
                            if (fitW || fitH)
                            {
                                var index = model.Index(r, c);
                                // A cell with an empty size hint counts as DefaultColumnWidth by
                                // DefaultRowHeight.
                                var size = new Size(DefaultColumnWidth, DefaultRowHeight);
                                var type = model.TypeRole(index);
                                var hintSize = binding.SizeHint(index, type);
                                if (!Size.Equals(ref hintSize, ref Size.Empty))
                                {
                                    size = hintSize;
                                }
                                // Each Automatic row keeps its tallest cell: hint heights 20 and
                                // 35 plus one empty hint with DefaultRowHeight 24 give 35.
                                if (fitH && size.Height > heights[r])
                                {
                                    heights[r] = size.Height;
                                }
                                if (fitW && size.Width > widths[c])
                                {
                                    widths[c] = size.Width;
                                }
                            }
                        }
                    }
                    for (int i = 0; i < heights.Length; i++)
                    {
                        // Zero means nothing was measured, so the section keeps its current height
                        // for that row.
                        if (heights[i] > 0)
                        {
                            _rowsInfo.SetSize(i, heights[i]);
                        }
                    }
                    for (int i = 0; i < widths.Length; i++)
                    {
                        if (widths[i] > 0)
                        {
                            _columnsInfo.SetSize(i, widths[i]);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Takes a content-space position; OnPointTouch adds ContentOffset before calling it.
        /// </summary>
        public int ColumnAt(int x) => _columnsInfo.Element(x);
        public int RowAt(int y) => _rowsInfo.Element(y);
        #region Обработка модели и вида
        protected override void OnBindingChanged()
        {
            // Before initialization, OnInitialize does the sizing, so it is skipped here.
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
        protected void OnRowsInserted(int startRow, int count)
        {
            // The section is edited first so its indexes match the model; OnModelChanged then
            // re-runs sizing over all rows and columns.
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
        #endregion
        #region Обновления для реакции на изменения в модели и виде
        protected void UpdateAfterRowInsert()
        {
            // A model with rows but no columns still gets one column slot at index 0.
            if (Model.ColumnsCount == 0)
            {
                _columnsInfo.Insert(0, 1);
            }
        }
        protected void UpdateAfterColumnInsert()
        {
            if (Model.RowsCount == 0)
            {
                _rowsInfo.Insert(0, 1);
            }
        }
        protected void UpdateAfterRowRemove()
        {
            // Removing the last row also empties the column section, so it holds no entries
            // either.
            if (Model.RowsCount == 0)
            {
                _columnsInfo.Clear();
            }
        }
        protected void UpdateAfterColumnRemove()
        {
            if (Model.ColumnsCount == 0)
            {
                _rowsInfo.Clear();
            }
        }

        #endregion
        protected void Update()
        {
            // Every public size, mode and padding setter ends here, so none of them triggers a
            // relayout before initialization.
            if (IsInitialized)
            {
                UpdateGeometry();
                UpdateContent(true);
            }
        }
        protected override void UpdateGeometry()
        {
            var width = _columnsInfo.Length();
            var height = _rowsInfo.Length();
            ContentSize = new Size(width, height);
        }
        /// <summary>
        /// Called per cell while content updates; it records the largest size per Automatic row
        /// and column so EndUpdateContent can grow or shrink them and relayout once.
        /// </summary>
        protected override void SetContentSize(Size size, Index index)
        {
            var c = index.Column;
            var r = index.Row;
            // The first report for a column is stored even if it is smaller than the current
            // width, which lets a pass shrink the column; later reports can only raise it. Widths
            // 80, 120 and 90 in column 2 leave 120.
            if (_columnsInfo.GetResizeMode(c) == ResizeMode.Automatic
                && (!_passWidths.TryGetValue(c, out var w) || size.Width > w))
            {
                _passWidths[c] = size.Width;
            }
            if (_rowsInfo.GetResizeMode(r) == ResizeMode.Automatic
                && (!_passHeights.TryGetValue(r, out var h) || size.Height > h))
            {
                _passHeights[r] = size.Height;
            }
        }
        protected override void BeginUpdateContent()
        {
            // Clearing here discards any sizes left from a pass that did not reach
            // EndUpdateContent.
            _isContentChanged = false;
            _passWidths.Clear();
            _passHeights.Clear();
        }
        protected override void EndUpdateContent()
        {
            // Only sizes that differ from the section are written, and Update runs only when at
            // least one did. A pass whose measurements match the current sizes therefore ends
            // without another relayout.
            foreach (var kv in _passWidths)
            {
                if (_columnsInfo.GetSize(kv.Key) != kv.Value)
                {
                    _isContentChanged = true;
                    _columnsInfo.SetSize(kv.Key, kv.Value);
                }
            }
            foreach (var kv in _passHeights)
            {
                if (_rowsInfo.GetSize(kv.Key) != kv.Value)
                {
                    _isContentChanged = true;
                    _rowsInfo.SetSize(kv.Key, kv.Value);
                }
            }
            _passWidths.Clear();
            _passHeights.Clear();
            if (_isContentChanged)
            {
                Update();
            }
        }
        protected override void OnPointTouch(Vector2D point)
        {
            // The point is shifted by ContentOffset into content coordinates, with each component
            // truncated to int.
            var x = (int)point.X + (int)ContentOffset.X;
            var y = (int)point.Y + (int)ContentOffset.Y;
            var col = ColumnAt(x);
            var row = RowAt(y);
            if(Model != null)
            {
                var index = Model.Index(row, col);
                // A touch whose index reports invalid is ignored.
                if (index.IsValid)
                {
                    DoIndexTouch(index);
                }
            }
        }
        protected override void OnPointTouchUp(Vector2D point)
        {
            // Same mapping as OnPointTouch, ending in DoIndexTouchUp.
            var x = (int)point.X + (int)ContentOffset.X;
            var y = (int)point.Y + (int)ContentOffset.Y;
            var col = ColumnAt(x);
            var row = RowAt(y);
            if (Model != null)
            {
                var index = Model.Index(row, col);
                if (index.IsValid)
                {
                    DoIndexTouchUp(index);
                }
            }
        }
    }
}
