using System;
using System.IO;
using System.Runtime.InteropServices;
using Evtero.Graphics;

namespace Evtero.Images
{
    /// <summary>
    /// Renders a vector image through the platform's SvgNative, from the binary document form
    /// or (xml) from SVG text, at the size the document gives at 96 dpi or fitted to OutSize.
    /// </summary>
    public static class BsvgImage
    {
        /// <summary>
        /// The dpi at which a document's own size is taken.
        /// </summary>
        public const float DefaultDpi = 96f;

        /// <summary>
        /// A binary document is recognised by the renderer parsing it.
        /// </summary>
        public static bool IsCompatible(Stream stream)
        {
            var native = SvgNative.Instance;
            if (native == null)
                return false;
            long position = stream.Position;
            try
            {
                IntPtr dom = Parse(native, ReadAll(stream), false);
                if (dom == IntPtr.Zero)
                    return false;
                native.Destroy(dom);
                return true;
            }
            finally
            {
                stream.Position = position;
            }
        }

        public static unsafe Image CreateImage(Stream stream, ImageOption option, ImageConversionTable table, bool xml)
        {
            var native = SvgNative.Instance;
            if (native == null)
                return null;
            IntPtr dom = Parse(native, ReadAll(stream), xml);
            if (dom == IntPtr.Zero)
                return null;
            try
            {
                float dpi = DefaultDpi;
                int width = native.Width(dom, dpi);
                int height = native.Height(dom, dpi);
                if (width <= 0 || height <= 0)
                    return null;
                if ((option.Scale & Option.Scale.FitOutSize) != 0 && option.OutSize.Width > 0 && option.OutSize.Height > 0)
                {
                    // The renderer scales evenly, so the smaller of the two ratios fits both sides.
                    dpi *= Math.Min((float)option.OutSize.Width / width, (float)option.OutSize.Height / height);
                    width = native.Width(dom, dpi);
                    height = native.Height(dom, dpi);
                }

                // Rendered in BGRA only where the conversion table keeps BGRA as it is.
                bool bgra = option.PrefferedFormat != SurfaceFormat.Rgba8888 && table != null && table.GetOutFormat(SurfaceFormat.Bgra) == SurfaceFormat.Bgra;
                var image = new BitmapImage(bgra ? SurfaceFormat.Bgra8888 : SurfaceFormat.Rgba8888, width, height, true);
                var bitmap = new BitmapRec { width = width, height = height, buffer = image.GetData() };
                native.RenderBitmap(dom, &bitmap, dpi, bgra);
                return image;
            }
            finally
            {
                native.Destroy(dom);
            }
        }

        private static byte[] ReadAll(Stream stream)
        {
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                return memory.ToArray();
            }
        }

        private static IntPtr Parse(SvgNative native, byte[] bytes, bool xml)
        {
            var handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try
            {
                IntPtr buffer = handle.AddrOfPinnedObject();
                return xml ? native.DomFromXml(buffer, bytes.Length) : native.DomFromBin(buffer, bytes.Length);
            }
            finally
            {
                handle.Free();
            }
        }
    }
}
