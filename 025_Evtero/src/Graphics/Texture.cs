using System;

namespace Evtero.Graphics
{
	/// <summary>
	/// An image in device memory with its mip levels. The low bits of ProgramDefines tell a shader
	/// how to sample it (see CommonDefines); effects OR them into the program key.
	/// </summary>
	public abstract class Texture : GraphicsObject
	{
		public readonly SurfaceFormat Format;
		public readonly LevelDescription[] LevelDescriptions;
		public readonly bool PremultipliedAlpha;
		public readonly int Width;
		public readonly int Height;
		public readonly float InverseWidth;
		public readonly float InverseHeight;

		private string _debugLabel;

		protected Texture(IGraphicsDevice device, SurfaceFormat format, LevelDescription[] levelDescriptions, bool premultipliedAlpha) : base(device)
		{
			Format = format;
			LevelDescriptions = levelDescriptions;
			PremultipliedAlpha = premultipliedAlpha;
			Width = levelDescriptions[0].Width;
			Height = levelDescriptions[0].Height;
			InverseWidth = Width == 0 ? 0f : 1f / Width;
			InverseHeight = Height == 0 ? 0f : 1f / Height;
		}

		/// <summary>
		/// Sampling bits: textured, alpha-only, premultiplied, with mip levels.
		/// </summary>
		public virtual ulong ProgramDefines
		{
			get
			{
				ulong defines = CommonDefines.Texturing;
				if (Format == SurfaceFormat.Alpha)
					defines |= CommonDefines.AlphaTexture;
				if (PremultipliedAlpha)
					defines |= CommonDefines.PremultAlpha;
				if (LevelDescriptions.Length > 1)
					defines |= CommonDefines.Mips;
				return defines;
			}
		}

		/// <summary>
		/// Names the device object for graphics debuggers, where the device supports it.
		/// </summary>
		public void SetDebugLabel(string label)
		{
			_debugLabel = label;
			if (!string.IsNullOrEmpty(label) && (GraphicsDevice.Info.Capabilities & GraphicsDeviceCapabilities.DebugLabel) != 0)
				SetDebugLabelInternal(label);
		}

		public string GetDebugLabel() => _debugLabel;

		protected abstract void SetDebugLabelInternal(string label);

		/// <summary>
		/// Bytes of one level of the given size. Compressed PVRTC formats count whole blocks.
		/// </summary>
		public static int SurfaceSize(SurfaceFormat format, int width, int height)
		{
			switch (format)
			{
				case SurfaceFormat.Rgba8888:
				case SurfaceFormat.Bgra8888:
				case SurfaceFormat.D24S8:
					return width * height * 4;
				case SurfaceFormat.Rgb565:
				case SurfaceFormat.Rgba4444:
				case SurfaceFormat.Argb4444:
				case SurfaceFormat.Rgba5551:
				case SurfaceFormat.Argb1555:
				case SurfaceFormat.Rg88:
				case SurfaceFormat.D16:
					return width * height * 2;
				case SurfaceFormat.Luminance:
				case SurfaceFormat.Alpha:
				case SurfaceFormat.R8:
					return width * height;
				case SurfaceFormat.RgbPvrtc2:
				case SurfaceFormat.RgbaPvrtc2:
					return Math.Max(width, 16) * Math.Max(height, 8) * 2 / 8;
				case SurfaceFormat.RgbPvrtc4:
				case SurfaceFormat.RgbaPvrtc4:
					return Math.Max(width, 8) * Math.Max(height, 8) * 4 / 8;
				case SurfaceFormat.Yuv:
					return width * height * 3 / 2;
				default:
					return 0;
			}
		}

		/// <summary>
		/// Bytes of the first levelCount levels, each half the size of the one before (at least 1).
		/// </summary>
		public static int SurfaceSize(SurfaceFormat format, int width, int height, int levelCount)
		{
			int size = 0;
			for (int i = 0; i < levelCount; i++)
			{
				size += SurfaceSize(format, Math.Max(width, 1), Math.Max(height, 1));
				width >>= 1;
				height >>= 1;
			}
			return size;
		}
	}
}
