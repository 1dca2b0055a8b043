/*
 * Installs the concrete P/Invoke implementations into the static Instance slot of each native
 * binding base class, covering zlib, XML, SVG, WebP, Ogg, MP3, FreeType and Bink. It must run
 * before any wrapper uses those slots. Constructing the objects loads no library, because each
 * extern is resolved on its first call.
 */
using Evtero.Audio.Ogg;
using Evtero.Audio.Mp3;
using Evtero.Images;
using Evtero.TtfFont;
using Evtero.Video.Bink;
using Evtero.Xml;
using Evtero.Zlib;
using Evtero.Internal.NativeBindings.Svg;
using Evtero.Internal.NativeBindings.WebP;
using Evtero.Internal.NativeBindings.FreeType;
using Evtero.Internal.NativeBindings.EzXml;
using Evtero.Internal.NativeBindings.ZLib;
using Evtero.Internal.NativeBindings.Ogg;
using Evtero.Internal.NativeBindings.Mp3;
using Evtero.Internal.NativeBindings.Bink;

namespace Evtero.Internal.NativeBindings
{
	public static class NativeInitializer
	{
		/// <summary>
		/// Calling this again replaces every Instance with a new object.
		/// </summary>
		public static void Initialize()
		{
			ZLibNative.Instance = new ZLibNativeImpl();
			EzXmlNative.Instance = new EzXmlNativeImpl();
			SvgNative.Instance = new SvgNativeImpl();
			WebPNative.Instance = new WebPNativeImpl();
			OggNative.Instance = new OggNativeImpl();
			Mp3Native.Instance = new Mp3NativeImpl();
			FreeTypeNative.Instance = new FreeTypeNativeImpl();
			BinkNative.Instance = new BinkNativeImpl();
		}
	}
}
