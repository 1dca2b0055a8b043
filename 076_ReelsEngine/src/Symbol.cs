using System.Collections.Generic;

namespace ReelsEngine
{
	/// <summary>
	/// A multi-cell symbol: a block of Height lines by Width reels of the icon Index, drawn as one
	/// graphic under its ComplexIndex.
	/// </summary>
	public class Symbol
	{
		public int Index { get; }

		public int Height { get; }

		public int Width { get; }

		/// <summary>
		/// The drawable id of the whole block; it never equals a plain icon index below 1000.
		/// </summary>
		public int ComplexIndex { get; }

		public Symbol(int index, int height, int width = 1)
		{
			Index = index;
			Height = height;
			Width = width;
			ComplexIndex = GetComplexIndex(index, height, width);
		}

		/// <summary>
		/// Packs the size above the icon index: icon 4 of 2 lines by 1 reel gives 201004.
		/// </summary>
		public static int GetComplexIndex(int index, int height, int width)
		{
			return (height * 100 + width) * 1000 + index;
		}

		public override string ToString()
		{
			return $"{Index}_{Height}x{Width}";
		}
	}

	/// <summary>
	/// Orders the sizes of one icon from the largest block to the smallest, so the first match
	/// found is the biggest symbol that fits.
	/// </summary>
	public class SymbolComparer : IComparer<Symbol>
	{
		public int Compare(Symbol x, Symbol y)
		{
			var area = (y.Height * y.Width).CompareTo(x.Height * x.Width);
			if (area != 0)
				return area;
			var height = y.Height.CompareTo(x.Height);
			return height != 0 ? height : y.Width.CompareTo(x.Width);
		}
	}
}
