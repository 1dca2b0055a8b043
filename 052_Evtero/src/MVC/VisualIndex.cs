/*
 * Pairs an Index with a RectangleF, both held as mutable public fields.
 */
namespace Evtero.MVC
{
	public struct VisualIndex
	{
		public VisualIndex(Index index, RectangleF rect)
		{
			Index = index;
			VisualRect = rect;
		}

		public Index Index;

		public RectangleF VisualRect;
	}
}
