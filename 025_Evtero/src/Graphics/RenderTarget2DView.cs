namespace Evtero.Graphics
{
	/// <summary>
	/// The surface a device context draws into: a window's back buffer or a render target.
	/// </summary>
	public class RenderTarget2DView
	{
		public readonly int Width;
		public readonly int Height;

		public RenderTarget2DView(int width, int height)
		{
			Width = width;
			Height = height;
		}

		public Size Size => new Size(Width, Height);
	}
}
