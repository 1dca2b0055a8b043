/*
 * Wraps an array of texture frames that is set once through the constructor.
 */
using Evtero;
using Evtero.Images;
using Evtero.Resource.Texture;

namespace Evtero.Resource.Texture
{
	public class TextureSheetResource
	{
		public readonly TextureFrameResource[] TextureFrames;

		public TextureSheetResource(TextureFrameResource[] textureFrames)
		{
			TextureFrames = textureFrames;
		}
	}
}
