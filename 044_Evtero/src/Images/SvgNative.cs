using System;

namespace Evtero.Images
{
    /// <summary>
    /// The SVG renderer the platform binds (NativeInitializer sets Instance): a document is
    /// parsed from XML or from the binary form, measured at a dpi and rendered into a bitmap.
    /// </summary>
    public abstract class SvgNative
    {
        public static SvgNative Instance;

        public abstract IntPtr DomFromXml(IntPtr srcBuf, int bufLen);

        public abstract IntPtr DomFromBin(IntPtr srcBuf, int bufLen);

        public abstract void Destroy(IntPtr dom);

        public abstract int Width(IntPtr dom, float dpi);

        public abstract int Height(IntPtr dom, float dpi);

        public abstract unsafe void RenderBitmap(IntPtr dom, BitmapRec* bmp, float dpi, bool bgra);
    }
}
