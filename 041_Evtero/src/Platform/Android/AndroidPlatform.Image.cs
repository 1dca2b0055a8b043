/*
 * Wraps an Android Bitmap as an engine Image. CreateImage decodes a stream with BitmapFactory,
 * optionally subsampling and scaling to a requested output size. It keeps the bitmap only when the
 * bitmap reports a config. The constructor locks the pixels and exposes them as a one-level
 * MipmapArray, whose width, pitch, height and data pointer back the Get overrides. Dispose unlocks
 * and frees the bitmap, so the pointer is only valid until then.
 */
using System;
using System.IO;
using Android.Graphics;
using Evtero.Graphics;
using Evtero.Images;
using Evtero.Renderers;
using Evtero.Media;
using NativeImage = Android.Graphics.Bitmap;

namespace Evtero.Platform.Android {
	internal class AndroidImage : Image {
		#region Static methods

		/// <summary>
		/// Returns null when decoding fails or the bitmap has no config. With FitOutSize the stream
		/// must be seekable, because it is read twice.
		/// </summary>
		public static AndroidImage CreateImage(Stream st, ImageOption option) {
			var unit = new Vector2D();
			AndroidImage result = null;

			using (BitmapFactory.Options op = new BitmapFactory.Options()) {
				NativeImage bitmap;

				// 如果 Scale.FitOutSize 已设置，则以特定 sample 提取图像。
				if ((option.Scale & Option.Scale.FitOutSize) != 0) {

					// A bounds-only pass fills OutWidth and OutHeight without allocating pixels.
					op.InJustDecodeBounds = true;
					BitmapFactory.DecodeStream(st, null, op);

					if ((option.Scale & Option.Scale.KeepAspectRatio) != 0) {
						var target = new Size(op.OutWidth, op.OutHeight);
						// OutSize becomes the source size times the scale returned in unit,
						// rounded. For example, with unit 0.2 on both axes a 1000x500 source gives
						// 200x100.
						Stretch.CalculateScale(StretchMode.Fit, StretchDirection.Both, ref option.OutSize, ref target, out unit);

						option.OutSize.Width = (int)(target.Width*unit.X + 0.5f);
						option.OutSize.Height = (int)(target.Height*unit.Y + 0.5f);
					}

					// These are rounded source-to-target ratios, for example 1000/200 = 5 and
					// 500/100 = 5. A ratio below 0.5 rounds to 0, which BitmapFactory treats as 1.
					int x = (int)((float)op.OutWidth / option.OutSize.Width + 0.5f);
					int y = (int)((float)op.OutHeight / option.OutSize.Height + 0.5f);

					// The smaller ratio is used, so the decoded image is subsampled less and the
					// final scale mostly shrinks it.
					op.InSampleSize = (x < y) ? x : y;

					op.InJustDecodeBounds = false;
					// Rewinds the stream, because the bounds pass consumed it.
					st.Seek(0, SeekOrigin.Begin);
					var originalBmp = BitmapFactory.DecodeStream(st, null, op);

					// CreateScaledBitmap can return the same instance when the size already
					// matches. The original is disposed only when a new bitmap was made.
					bitmap = originalBmp == null ? null : NativeImage.CreateScaledBitmap(originalBmp, option.OutSize.Width, option.OutSize.Height, false);
					if (bitmap != originalBmp) {
						originalBmp.Dispose();
					}
				} else {
					bitmap = BitmapFactory.DecodeStream(st, null, op);
				}

				if (bitmap != null) {
					// A bitmap without a config can't be mapped to a SurfaceFormat, so it is
					// released and the result stays null.
					if (bitmap.GetConfig() != null) {
						result = new AndroidImage(bitmap);
					} else {
						bitmap.Dispose();
					}
				}

			}

			return result;
		}

		#endregion

		#region Constructors and Destructors

		public AndroidImage(NativeImage bitmap) {
			_bitmap = bitmap;
			_format = ConvertFormat(bitmap.GetConfig());
			// One level with one data slot, filled from the bitmap below.
			_mipmapArray = new MipmapArray(new LevelDescription[1], new IntPtr[1,1]);

			_mipmapArray.Descriptions[0].Width = _bitmap.Width;
			_mipmapArray.Descriptions[0].Height = _bitmap.Height;
			_mipmapArray.Descriptions[0].Pitch = _bitmap.RowBytes;
			// The pointer stays valid until Dispose unlocks the pixels.
			_mipmapArray.Data[0, 0] = bitmap.LockPixels();
		}

		#endregion

		#region Overrides of Image

		public override bool PremultipliedAlpha => true;

		public override SurfaceFormat GetFormat() {
			return _format;
		}

		public override int GetPitch() {
			return _mipmapArray.Descriptions[0].Pitch;
		}

		public override int GetWidth() {
			return _mipmapArray.Descriptions[0].Width;
		}

		public override int GetHeight() {
			return _mipmapArray.Descriptions[0].Height;
		}

		public override IntPtr GetData() {
			return _mipmapArray.Data[0, 0];
		}

		public override MipmapArray MipmapArray => _mipmapArray;

		#endregion

		#region Support Methods

		/// <summary>
		/// Configs not listed here fall back to Color.
		/// </summary>
		private static SurfaceFormat ConvertFormat(NativeImage.Config config) {
			var result = SurfaceFormat.Color;

			if (config == NativeImage.Config.Argb8888) {
				result = SurfaceFormat.Color;
			} else if (config == NativeImage.Config.Argb4444) {
				result = SurfaceFormat.Bgra4444;
			} else if (config == NativeImage.Config.Rgb565) {
				result = SurfaceFormat.Bgr565;
			} else if (config == NativeImage.Config.Alpha8) {
				result = SurfaceFormat.Alpha8;
			} 
			return result;
		}

		#endregion

		#region Overrides of Image

		protected override void Dispose(bool disposing) {
			if (disposing) {
				_bitmap.UnlockPixels();
				_bitmap.Dispose();
			}
		}

		#endregion

		private readonly NativeImage _bitmap;
		private readonly MipmapArray _mipmapArray;
		private readonly SurfaceFormat _format;
	}
}
