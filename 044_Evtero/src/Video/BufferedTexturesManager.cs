using System;
using Evtero.Graphics;
using Evtero.Utils;

namespace Evtero.Video
{
	/// <summary>
	/// Sets of textures, one a plane of a video frame (Y, U, V and maybe A), used in turn so a
	/// frame can be uploaded while the previous one is still drawn. The textures are made again
	/// when the graphics context comes back.
	/// </summary>
	public class BufferedTexturesManager : IDisposable
	{
		private readonly IGraphicsDevice _device;
		private readonly SurfaceFormat _format;
		private readonly bool _premultAlpha;
		private readonly Size[] _sizes;
		private readonly Texture2D[][] _sets;
		private int _next;

		public BufferedTexturesManager(IGraphicsDevice device, int bufferLevel, SurfaceFormat format, bool premultAlpha, params Size[] sizes)
		{
			_device = device;
			_format = format;
			_premultAlpha = premultAlpha;
			_sizes = sizes;
			_sets = new Texture2D[Math.Max(bufferLevel, 1)][];
			CreateTextures();
		}

		/// <summary> The next set, one texture a plane in the order of the sizes given. </summary>
		public Texture2D[] NextTextureSet()
		{
			Texture2D[] set = _sets[_next];
			_next = (_next + 1) % _sets.Length;
			return set;
		}

		public void ContextReady()
		{
			ReleaseTextures();
			CreateTextures();
		}

		private void CreateTextures()
		{
			for (int i = 0; i < _sets.Length; i++)
			{
				var set = new Texture2D[_sizes.Length];
				for (int plane = 0; plane < _sizes.Length; plane++)
				{
					set[plane] = _device.CreateTexture<Texture2D>(_format, _sizes[plane].Width, _sizes[plane].Height, _premultAlpha, IntPtr.Zero);
				}
				_sets[i] = set;
			}
			_next = 0;
		}

		private void ReleaseTextures()
		{
			foreach (Texture2D[] set in _sets)
			{
				if (set == null)
				{
					continue;
				}
				foreach (Texture2D texture in set)
				{
					texture?.Release();
				}
			}
		}

		public void Dispose()
		{
			ReleaseTextures();
			Array.Clear(_sets, 0, _sets.Length);
		}
	}
}
