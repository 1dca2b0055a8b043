using Evtero.Utils;

namespace Evtero.Graphics
{
	/// <summary>
	/// A skinned mesh with the texture it is drawn with, as the content manager loads it from a
	/// package. The texture is held by one reference for the lifetime of this object.
	/// </summary>
	public class TexturedSkinnedMesh : DisposableResource
	{
		public readonly SkinnedMesh SkinnedMesh;
		public readonly Texture2D Texture;

		public TexturedSkinnedMesh(SkinnedMesh skinnedMesh, Texture2D texture)
		{
			SkinnedMesh = skinnedMesh;
			Texture = texture;
			Texture.AddReference();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				Texture.Release();
			base.Dispose(disposing);
		}
	}
}
