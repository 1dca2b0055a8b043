/*
 * Gathers start-up settings for the platform layer: frame buffer format, sound source counts,
 * graphics capabilities to use, the shader stream source, and two behaviour flags.
 */
#region Using Statements


using Evtero.Graphics;
using Evtero.Utils;

#endregion // Using Statements

namespace Evtero.Platform
{
	public class PlatformOptions
	{
		public FrameBufferFormat FrameBufferFormat;
		public int SoundSources;
		public int CachedSoundSources;

		public GraphicsDeviceCapabilities UseCapabilities;

		public IStreamNameSource ShaderResourceSource;

		public bool CreateNewSyncContextOnCopy;
		public bool UseBufferedStreamForSpine;

		public PlatformOptions()
		{
			// Only the sample count is set here, so Depth and Stencil stay 0 unless a caller
			// assigns them.
			FrameBufferFormat.SamplesCount = 1;
			UseCapabilities = GraphicsDeviceCapabilities.MapBufferRange;
			SoundSources = 8;
			CachedSoundSources = 16;
		}
	}
}
