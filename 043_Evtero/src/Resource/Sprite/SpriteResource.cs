/*
 * Holds a texture name, which stays writable, and a readonly reference to its frame array.
 */
using Evtero;
using Evtero.Graphics;
using Evtero.Resource.Sprite;

namespace Evtero.Resource.Sprite
{
	public class SpriteResource
	{
		public string TextureName;
		public readonly SpriteFrameResource[] Frames;

		public SpriteResource(string textureName, SpriteFrameResource[] frames)
		{
			TextureName = textureName;
			Frames = frames;
		}
	}
}
