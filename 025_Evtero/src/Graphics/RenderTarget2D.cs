namespace Evtero.Graphics
{
	/// <summary>
	/// A texture that can be drawn into through its View, with an optional depth-stencil surface.
	/// </summary>
	public abstract class RenderTarget2D : Texture2D
	{
		public readonly SurfaceFormat DepthStencilFormat;

		protected RenderTarget2D(IGraphicsDevice device, SurfaceFormat format, SurfaceFormat depthStencilFormat, LevelDescription[] levelDescriptions, bool premultipliedAlpha)
			: base(device, format, levelDescriptions, premultipliedAlpha)
		{
			DepthStencilFormat = depthStencilFormat;
		}

		public abstract RenderTarget2DView View { get; }

		public override ulong ProgramDefines => base.ProgramDefines | CommonDefines.RenderTarget;
	}
}
