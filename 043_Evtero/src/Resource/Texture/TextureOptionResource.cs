/*
 * Bundles image options with a flag for generating mipmaps.
 */
using Evtero;
using Evtero.Images;

namespace Evtero.Resource.Texture
{
	public class TextureOptionResource
	{
		public ImageOption ImageOption;
		public bool GenerateMips;
	}
}
