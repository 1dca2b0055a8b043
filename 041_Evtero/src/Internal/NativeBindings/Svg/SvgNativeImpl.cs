/*
 * Binds the native libsvgren.so SVG renderer and implements SvgNative by forwarding each override
 * to its extern with the arguments unchanged. A caller builds an opaque DOM handle from an XML or
 * binary buffer of bufLen bytes, asks it for a width and height at a given dpi, renders it into a
 * BitmapRec, and releases it with Destroy.
 */
using System;
using System.Runtime.InteropServices;

using Evtero.Images;

namespace Evtero.Internal.NativeBindings.Svg
{
	public class SvgNativeImpl : SvgNative
	{
		const string SvgRenDll = "libsvgren.so";
		const CallingConvention CallConvention = CallingConvention.Cdecl;

		[DllImport(SvgRenDll, CallingConvention = CallingConvention.Cdecl)]
		public static extern IntPtr CreateDomFromXml(IntPtr srcBuf, int bufLen);

		[DllImport(SvgRenDll, CallingConvention = CallingConvention.Cdecl)]
		public static extern IntPtr CreateDomFromBin(IntPtr srcBuf, int bufLen);

		[DllImport(SvgRenDll, CallingConvention = CallingConvention.Cdecl)]
		public static extern void DestroyDom(IntPtr dom);

		[DllImport(SvgRenDll, CallingConvention = CallingConvention.Cdecl)]
		public static extern int GetWidth(IntPtr dom, float dpi);

		[DllImport(SvgRenDll, CallingConvention = CallingConvention.Cdecl)]
		public static extern int GetHeight(IntPtr dom, float dpi);

		/// <summary>
		/// A bool parameter is marshalled by default as a 4-byte integer holding 0 or 1, so the
		/// matching native parameter has to be int-sized.
		/// </summary>
		[DllImport(SvgRenDll, CallingConvention = CallingConvention.Cdecl)]
		public static extern unsafe void Render(IntPtr dom, BitmapRec* bmp, float dpi, bool bgra);

		public override unsafe IntPtr DomFromXml(IntPtr srcBuf, int bufLen)
		{
			return CreateDomFromXml(srcBuf, bufLen);
		}

		public override unsafe IntPtr DomFromBin(IntPtr srcBuf, int bufLen)
		{
			return CreateDomFromBin(srcBuf, bufLen);
		}

		public override void Destroy(IntPtr dom)
		{
			DestroyDom(dom);
		}

		/// <summary>
		/// dpi is passed through as a float; the pixel size for a given dpi is computed entirely on
		/// the native side.
		/// </summary>
		public override int Width(IntPtr dom, float dpi)
		{
			return GetWidth(dom, dpi);
		}

		public override int Height(IntPtr dom, float dpi)
		{
			return GetHeight(dom, dpi);
		}

		public override unsafe void RenderBitmap(IntPtr dom, BitmapRec* bmp, float dpi, bool bgra)
		{
			Render(dom, bmp, dpi, bgra);
		}
	}
}
