namespace Evtero.Graphics
{
	/// <summary>
	/// Six square faces (FacesCount of them filled) sharing one level chain.
	/// </summary>
	public abstract class TextureCube : Texture
	{
		public readonly int FacesCount;

		protected TextureCube(IGraphicsDevice device, SurfaceFormat format, LevelDescription[] levelDescriptions, int faceCount, bool premultipliedAlpha)
			: base(device, format, levelDescriptions, premultipliedAlpha)
		{
			FacesCount = faceCount;
		}
	}
}
