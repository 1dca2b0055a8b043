using Evtero;

namespace ReelsEngine.BaseGame
{
	/// <summary>
	/// A cell of the reels with the icon drawn in it. Two cells are equal when reel, line and icon
	/// match, whether animated or not.
	/// </summary>
	public class IconIndex
	{
		public int Line;
		public int Reel;
		public int DrawableIndex;
		public bool IsAnimated;

		public IconIndex(int reel, int line, int drawIndex, bool isAnimated = true)
		{
			Reel = reel;
			Line = line;
			DrawableIndex = drawIndex;
			IsAnimated = isAnimated;
		}

		public override bool Equals(object obj)
		{
			var other = obj as IconIndex;
			return other != null && other.GetType() == GetType()
				&& Line == other.Line && Reel == other.Reel && DrawableIndex == other.DrawableIndex;
		}

		public override int GetHashCode()
		{
			return ((Line * 397) ^ Reel) * 397 ^ DrawableIndex;
		}

		/// <summary>
		/// The cell as a grid point: the reel is X, the line Y.
		/// </summary>
		public Point AsPoint()
		{
			return new Point(Reel, Line);
		}
	}
}
