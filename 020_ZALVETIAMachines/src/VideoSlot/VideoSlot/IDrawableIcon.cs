/*
 * Icon at position X, Y that draws itself under a given transform.
 */
using Evtero;
using Evtero.Graphics;

namespace ZALVETIA.Machines.VideoSlot.VideoSlot
{
	public interface IDrawableIcon
	{
		int X { get; }
		int Y { get; }

		void Draw(RenderContext renderContext, RenderSupport renderSupport, Matrix2D transform);
	}
}
