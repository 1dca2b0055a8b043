using Evtero.Utils;

namespace Evtero.Graphics
{
	/// <summary>
	/// A device object (buffer, state, texture, layout). Textures report the device memory they
	/// take and give back through Track and UnTrack, which PerformanceCollector sums.
	/// </summary>
	public abstract class GraphicsObject : GraphicsResource
	{
		protected GraphicsObject(IGraphicsDevice device) : base(device)
		{
		}

		protected void Track(int bytes) => PerformanceCollector.TextureAlloc(bytes);

		protected void UnTrack(int bytes) => PerformanceCollector.TextureFree(bytes);

		protected override void OnContextLost()
		{
		}

		protected override void OnContextReady()
		{
		}
	}
}
