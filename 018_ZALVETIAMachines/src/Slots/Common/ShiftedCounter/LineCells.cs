using System;
using System.Collections.Generic;
using System.Linq;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Ext;
using Evtero.Utils;
using ReelsEngine.V2ToV3Migration;

namespace Slots.Common.ShiftedCounter
{
    /// <summary>
    /// A number shown as a line of cells (one text a character, taken from the texts it is handed), centred in its
    /// holder: a new value sets its characters (comma-grouped) on the cells and slides the cells from where the last
    /// value stood to their new places over the shift's duration. A line wider than the holder is scaled down to fit (in
    /// height too where a subclass says so).
    /// </summary>
    public class LineCells
    {
        protected readonly Size _holderSize;
        protected readonly Size _cellSize;
        private readonly int _shiftDuration;
        private readonly List<GameComponent> _cells;
        private readonly CellPropsProvider _cellPropsProvider;
        private List<float> _cellsX = new List<float>();
        private float _scale = 1f;
        protected readonly ActiveCells _activeCells = new ActiveCells();

        public LineCells(Size holderSize, Size cellSize, int shiftDuration, IEnumerable<GameComponent> availableTexts,
            CellPropsProvider cellPropsProvider)
        {
            _holderSize = holderSize;
            _cellSize = cellSize;
            _shiftDuration = shiftDuration;
            _cells = availableTexts.ToList();
            _cellPropsProvider = cellPropsProvider ?? new CellPropsProvider();
            _cells.ForEach(cell => cell.Visible = false);
        }

        /// <summary>The value shown now (its characters on the cells), as the last shift left it.</summary>
        public string Text { get; private set; } = string.Empty;

        /// <summary>Shows the value: its characters are set when the action starts, then the cells slide to their places.</summary>
        public virtual AbstractIntervalAction GetShiftAction(double value)
        {
            var text = Math.Round(value).ToCommaSeparatedString();
            List<float> from = null, to = null;
            var shift = new InterpolateIntervalAction<float>().WithParameters(_shiftDuration, 0f, 1f, MathHelper.LinearInterpolation);
            shift.ValueChange += progress => Place(from, to, progress);
            return new SequenceInterval(new FuncIntervalAction(() =>
            {
                // More characters than cells: the last ones are left out.
                Text = text.Length > _cells.Count ? text.Substring(0, _cells.Count) : text;
                _activeCells.Cells = _cells.Take(Text.Length).ToList();
                to = Layout(Text);
                // The cells slide from the last value's places (a cell that showed nothing comes from the first new place).
                from = to.Select((x, index) => index < _cellsX.Count ? _cellsX[index] : to[0]).ToList();
                for (var index = 0; index < _cells.Count; index++)
                {
                    _cells[index].Visible = index < Text.Length;
                    if (index < Text.Length)
                        _cells[index].GetFormattedTextLine().Text = Text[index].ToString();
                }
                Place(from, to, 0f);
                _cellsX = to;
            }, false), shift);
        }

        /// <summary>Each character's cell's left edge, the line scaled down to the holder's width and centred in it.</summary>
        private List<float> Layout(string text)
        {
            var advances = text.Select(symbol => _cellSize.Width * (1f - _cellPropsProvider.GetCellShift(symbol))).ToList();
            var width = advances.Sum();
            _activeCells.Width = width;
            _scale = _activeCells.GetCellsScale(_holderSize.Width);
            var x = (_holderSize.Width - width * _scale) / 2f;
            var places = new List<float>();
            foreach (var advance in advances)
            {
                places.Add(x);
                x += advance * _scale;
            }
            return places;
        }

        private void Place(List<float> from, List<float> to, float progress)
        {
            if (from == null)
                return;
            for (var index = 0; index < to.Count; index++)
            {
                var transform = _cells[index].GetTransformModel();
                transform.PositionX = from[index] + (to[index] - from[index]) * progress;
                transform.Scale = new Vector2D(_scale, IsUseYScale ? _scale : 1f);
            }
            CenterVertically();
        }

        /// <summary>Whether a line scaled down to the holder's width is scaled so in height too (else only in width).</summary>
        protected virtual bool IsUseYScale => false;

        /// <summary>The cells centred in the holder's height.</summary>
        protected virtual void CenterVertically()
        {
            _activeCells.SetPositionY((_holderSize.Height - _cellSize.Height) / 2f);
        }

        /// <summary>The cells that show the value now and their line's unscaled width.</summary>
        protected class ActiveCells
        {
            public List<GameComponent> Cells = new List<GameComponent>();
            public float Width;

            /// <summary>The scale that fits the line into a holder this wide (1 where it fits).</summary>
            public float GetCellsScale(float holderWidth) => Width > holderWidth && Width > 0 ? holderWidth / Width : 1f;

            public void SetPositionY(float y) => Cells.ForEach(cell => cell.GetTransformModel().PositionY = y);
        }
    }
}
