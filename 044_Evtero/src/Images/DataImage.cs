using System;
using System.Runtime.InteropServices;
using Evtero.Graphics;

namespace Evtero.Images
{
    /// <summary>
    /// An image whose levels lie in one block of memory that it owns, as the PVR decoders read
    /// them.
    /// </summary>
    public class DataImage : Image
    {
        private readonly SurfaceFormat _format;
        private readonly bool _premultipliedAlpha;
        private readonly MipmapArray _mipmapArray;
        private IntPtr _memory;

        /// <summary>
        /// Takes over memory (from Marshal.AllocHGlobal); data points into it.
        /// </summary>
        public DataImage(SurfaceFormat format, bool premultipliedAlpha, LevelDescription[] levels, IntPtr[,] data, IntPtr memory)
        {
            _format = format;
            _premultipliedAlpha = premultipliedAlpha;
            _mipmapArray = new MipmapArray(levels, data);
            _memory = memory;
        }

        public override bool PremultipliedAlpha => _premultipliedAlpha;

        public override SurfaceFormat GetFormat() => _format;

        public override int GetPitch() => _mipmapArray.Descriptions[0].Pitch;

        public override int GetWidth() => _mipmapArray.Descriptions[0].Width;

        public override int GetHeight() => _mipmapArray.Descriptions[0].Height;

        public override IntPtr GetData() => _mipmapArray.Data[0, 0];

        public override MipmapArray MipmapArray => _mipmapArray;

        protected override void Dispose(bool disposing)
        {
            Marshal.FreeHGlobal(_memory);
            _memory = IntPtr.Zero;
        }
    }
}
