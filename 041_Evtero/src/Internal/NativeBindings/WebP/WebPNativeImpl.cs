/*
 * Wraps four libwebp decoder entry points behind WebPNative and turns the library's integer
 * results into booleans. The feature query and the decoder config setup go through the Internal
 * variants, which take the decoder ABI version. Decode fills the output buffer described by the
 * config, and FreeDecBuffer hands that buffer back to the library to release.
 */
using System;
using System.Runtime.InteropServices;

using Evtero.Images;

namespace Evtero.Internal.NativeBindings.WebP
{
	/// <summary>
	/// WebP decoding through libwebp.
	/// </summary>
	public class WebPNativeImpl : WebPNative
	{
		const string WebPDll = "libwebp";

		/// <summary>
		/// The decoder ABI of libwebp 1.2 (WEBP_DECODER_ABI_VERSION), checked by the library.
		/// </summary>
		const int DecoderAbiVersion = 0x0209;

		[DllImport(WebPDll, CallingConvention = CallingConvention.Cdecl)]
		static extern unsafe int WebPGetFeaturesInternal(byte* data, UIntPtr dataSize, WebPBitstreamFeatures* features, int version);

		[DllImport(WebPDll, CallingConvention = CallingConvention.Cdecl)]
		static extern unsafe int WebPInitDecoderConfigInternal(WebPDecoderConfig* config, int version);

		[DllImport(WebPDll, CallingConvention = CallingConvention.Cdecl)]
		static extern unsafe int WebPDecode(byte* data, UIntPtr dataSize, WebPDecoderConfig* config);

		[DllImport(WebPDll, CallingConvention = CallingConvention.Cdecl)]
		static extern unsafe void WebPFreeDecBuffer(WebPDecBuffer* buffer);

		public override unsafe bool GetFeatures(byte* data, int size, out WebPBitstreamFeatures features)
		{
			WebPBitstreamFeatures result;
			// 0 is VP8_STATUS_OK.
			bool ok = WebPGetFeaturesInternal(data, (UIntPtr)size, &result, DecoderAbiVersion) == 0;
			features = result;
			return ok;
		}

		public override unsafe bool InitDecoderConfig(WebPDecoderConfig* config)
		{
			// Unlike the other calls, this one returns nonzero on success and zero on failure, so
			// the test here is inverted.
			return WebPInitDecoderConfigInternal(config, DecoderAbiVersion) != 0;
		}

		public override unsafe bool Decode(byte* data, int size, WebPDecoderConfig* config)
		{
			// Any status other than 0 counts as a failed decode.
			return WebPDecode(data, (UIntPtr)size, config) == 0;
		}

		public override unsafe void FreeDecBuffer(WebPDecBuffer* buffer)
		{
			WebPFreeDecBuffer(buffer);
		}
	}
}
