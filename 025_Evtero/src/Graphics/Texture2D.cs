/*
 * A Texture subclass adding nothing; its constructor passes format, levels and alpha flag straight
 * up.
 */
namespace Evtero.Graphics
{
	public abstract class Texture2D : Texture
	{
		protected Texture2D(IGraphicsDevice device, SurfaceFormat format, LevelDescription[] levelDescriptions, bool premultipliedAlpha)
			: base(device, format, levelDescriptions, premultipliedAlpha)
		{
		}
	}
}
