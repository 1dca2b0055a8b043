/*
 * Holds a single image level in one unmanaged block, sized by Texture.SurfaceSize and wrapped in a
 * MipmapArray, and answers every Image query from level 0 of that array. Dispose frees the block
 * through the pointer stored at Data[0, 0].
 */
using System;
using System.Runtime.InteropServices;
using Evtero.Graphics;

namespace Evtero.Images
{
    /// <summary>
    /// An image of one level held in its own memory, such as pixels read back from a render
    /// target, to be encoded or drawn.
    /// </summary>
    public class BitmapImage : Image
    {
        private readonly SurfaceFormat _format;
        private readonly bool _premultipliedAlpha;
        private readonly MipmapArray _mipmapArray;
        private readonly int _dataSize;

        public BitmapImage(SurfaceFormat format, int width, int height, bool premultipliedAlpha)
        {
            _format = format;
            _premultipliedAlpha = premultipliedAlpha;
            _dataSize = Texture.SurfaceSize(format, width, height);
            // At least one byte is allocated, so a zero-sized surface still gets a real pointer
            // for MipmapArray.Make and for FreeHGlobal in Dispose.
            IntPtr data = Marshal.AllocHGlobal(Math.Max(_dataSize, 1));
            _mipmapArray = MipmapArray.Make(format, width, height, data);
        }

        public override bool PremultipliedAlpha => _premultipliedAlpha;

        public override SurfaceFormat GetFormat() => _format;

        public override int GetPitch() => _mipmapArray.Descriptions[0].Pitch;

        public override int GetWidth() => _mipmapArray.Descriptions[0].Width;

        public override int GetHeight() => _mipmapArray.Descriptions[0].Height;

        public override IntPtr GetData() => _mipmapArray.Data[0, 0];

        public int GetDataSize() => _dataSize;

        public override MipmapArray MipmapArray => _mipmapArray;

        protected override void Dispose(bool disposing)
        {
            Marshal.FreeHGlobal(_mipmapArray.Data[0, 0]);
        }
    }
}
