/*
 * Pairs a color with a polyline and builds the line sets used for drawing. DefaultLineModel keeps
 * three polyline sheets: lines, symbol bounds and reel bounds. From each sheet it creates a
 * parallel array of white ColoringLine objects, all of one width. Getters return either the
 * drawable entry or the raw point data at the same index.
 */
using System;
using Evtero;
using Evtero.Graphics;
using Evtero.Graphics.Primitives;
using Evtero.Polyline;

namespace ReelsEngine.Lines
{
	public class ColoringLine
	{
		public ColoringLine(Color color, Polyline line)
		{
			Color = color;
			Line = line;
		}

		/// <summary>
		/// Takes the other line's Color and Line values through the main constructor.
		/// </summary>
		public ColoringLine(ColoringLine other) : this(other.Color, other.Line) { }

		public Color Color { get; set; }
		public Polyline Line { get; set; }
	}

	public class DefaultLineModel : ILineModel
	{
		protected ColoringLine[] _drawableLines;

		protected ColoringLine[] _drawableSymbolsBound;

		protected ColoringLine[] _drawableReelsBound;

		protected PolylineSheet _linesData;

		protected PolylineSheet _symbolsBoundData;

		protected PolylineSheet _reelsBoundData;

		public DefaultLineModel(PolylineSheet linesData, PolylineSheet symbolsBoundData, PolylineSheet reelsBoundData, float lineWidth)
		{
			_linesData = linesData;
			// The lines sheet is built as open polylines, and the two bound sheets as closed ones.
			_drawableLines = MakeColoringLine(linesData, lineWidth, false);

			_symbolsBoundData = symbolsBoundData;
			_drawableSymbolsBound = MakeColoringLine(_symbolsBoundData, lineWidth, true);

			_reelsBoundData = reelsBoundData;
			_drawableReelsBound = MakeColoringLine(_reelsBoundData, lineWidth, true);
		}

		private ColoringLine[] MakeColoringLine(PolylineSheet linesData, float lineWidth, bool isClosedLine)
		{
			ColoringLine[] drawingLines = new ColoringLine[linesData.Lines.Length];
			for (int i = 0; i < linesData.Lines.Length; i++)
				drawingLines[i] = new ColoringLine(Color.White, new Polyline(linesData.Lines[i].Points, lineWidth, isClosedLine));
			return drawingLines;
		}

		public ColoringLine GetLine(Int32 index)
		{
			// Indexes the arrays directly, so an index outside the sheet throws
			// IndexOutOfRangeException.
			return _drawableLines[index];
		}

		public PolylinePoints GetLineData(Int32 index)
		{
			return _linesData.Lines[index];
		}

		public ColoringLine GetSymbolBoundLine(Int32 index)
		{
			return _drawableSymbolsBound[index];
		}

		public PolylinePoints GetSymbolBoundLineData(Int32 index)
		{
			return _symbolsBoundData.Lines[index];
		}

		/// <summary>
		/// The icon argument is ignored here; because the method is virtual, a subclass may use it.
		/// </summary>
		public virtual ColoringLine GetReelBoundLine(int index, int icon)
		{
			return _drawableReelsBound[index];
		}

		public virtual PolylinePoints GetReelBoundLineData(int reelIndex, int icon)
		{
			return _reelsBoundData.Lines[reelIndex];
		}

		public int LineCount => _drawableLines.Length;

		public int SymbolBoundLineCount => _drawableSymbolsBound.Length;

		public int ReelBoundLineCount => _drawableReelsBound.Length;
	}
}
