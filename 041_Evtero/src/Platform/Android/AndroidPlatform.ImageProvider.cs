/*
 * Sends image decoding and encoding through Android's own codecs where they apply. Decode sniffs
 * the stream for JPEG, PNG or GIF headers and tries AndroidImage. It falls back to the base
 * provider for other formats or when the native decode returns null. Encoding supports only
 * Color-format images to PNG: pixels are copied into an Android bitmap with their byte order
 * swapped and compressed at quality 100.
 */
using System;
using System.IO;
using Evtero.Graphics;
using Evtero.Images;
using Evtero.Media;
using NativeImage = Android.Graphics.Bitmap;

namespace Evtero.Platform.Android {
	internal class AndroidImageProvider : DefaultImageProvider {
		#region Constructors and Destructors

		public AndroidImageProvider(IGraphicsDevice device, Evtero.Images.ImageConversionTable table) : base(device, table) { }

		#endregion

		#region Overrides of ImageProvider

		public override Evtero.Images.Image Decode(Stream stream, Evtero.Images.ImageOption option) {
			// The format checks read header bytes, so the stream is rewound before sniffing and
			// again before decoding.
			stream.Seek(0,SeekOrigin.Begin);
			if (Evtero.Images.Image.JpegCompatible(stream) || Evtero.Images.Image.PngCompatible(stream) || Evtero.Images.Image.GifCompatible(stream)) {
				
				stream.Seek(0, SeekOrigin.Begin);
				var img = AndroidImage.CreateImage(stream, option);
				if (img != null) {
					return img;
				}
			}

			return base.Decode(stream, option);
		}

		/// <summary>
		/// Only Color-format images to PNG are accepted; a null image or any other pair returns
		/// false.
		/// </summary>
		public override bool CanEncode(BitmapImage image, ImageFormat format) {
			if (image == null)
				return false;

			var imgFormat = image.GetFormat();

			if (imgFormat != SurfaceFormat.Color) {
				return false;
			}

			if (format == ImageFormat.Png)
				return true;

			return false;
			
		}

		public override void Encode(Stream st, BitmapImage bitmapImage, ImageFormat format) {
			if (!CanEncode(bitmapImage, format))
				throw new NotSupportedException();
			
			var nativeBmp = CreateAndroidBitmap(bitmapImage);
			try {
				// A false return from Compress is reported as NotSupportedException.
				if (!nativeBmp.Compress(NativeImage.CompressFormat.Png, 100, st)) {
					throw new NotSupportedException();
				}
			} finally {
				// Runs in finally, so the native pixels are freed even when Compress fails or
				// throws.
				nativeBmp.Recycle();
				nativeBmp.Dispose();
			}
	
		}

		#endregion

		#region Support Methods

		private static NativeImage CreateAndroidBitmap(BitmapImage bitmapImage) {
			if (bitmapImage.GetFormat() != SurfaceFormat.Color)
				throw new NotSupportedException();

			var sz = bitmapImage.GetDataSize();
			// Four bytes per pixel in Color format.
			var len = sz/4;

			unsafe {
				var buf = (uint*)bitmapImage.GetData();
				var arr = new int[len];
				for (int i = 0; i < len; i++) {
					var p = buf[i];
					// Swaps the lowest and third bytes of each pixel and keeps the other two. For
					// example, 0xAABBCCDD becomes 0xAADDCCBB, matching the ARGB ints CreateBitmap
					// expects.
					var n = p & 0xff00ff00 | (p << 16 & 0xff0000) | (p >> 16 & 0xff);
					arr[i] = (int)n;
				}

				var result = NativeImage.CreateBitmap(arr, bitmapImage.GetWidth(),bitmapImage.GetHeight(), NativeImage.Config.Argb8888);
				return result;
			}

		}

		#endregion
	}
}
