namespace Evtero.Resource.Scene.V3
{
	/// <summary>
	/// TextureOutputResource's output type ids under the names the V2 scene builder of V3 data uses.
	/// </summary>
	public static class TextureOutputType
	{
		public const int TextureRenderer = TextureOutputResource.TextureRendererOutput;
		public const int Mask = TextureOutputResource.MaskModelOutput;
		public const int Blur = TextureOutputResource.BlurOutput;
		public const int Glow = TextureOutputResource.GlowOutput;
		public const int Mesh = TextureOutputResource.MeshOutput;
		public const int SkinnedMesh = TextureOutputResource.SkinnedMeshOutput;
		public const int QuadMesh = TextureOutputResource.QuadMeshOutput;
	}
}
