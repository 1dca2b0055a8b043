/*
 * A packed header of thirteen unsigned 32-bit fields, and an enum of four pixel formats.
 */
using System;
using System.Runtime.InteropServices;

namespace Evtero.Images
{
    /// <summary>
    /// Pack = 1 leaves no padding, so the struct is 13 × 4 = 52 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PvrHeader
    {
        public UInt32 version;

        public UInt32 flags;

        public UInt32 pixels_format;

        public UInt32 pixels_format2;

        public UInt32 colorspace;

        public UInt32 channel_type;

        public UInt32 height;

        public UInt32 width;

        public UInt32 depth;

        public UInt32 num_surfaces;

        public UInt32 num_faces;

        public UInt32 mipmap_count;

        public UInt32 metadata_size;
    }

    public enum PvrPixelFormat
    {
        RgbPvrtc2, RgbaPvrtc2, RgbPvrtc4, RgbaPvrtc4
    }
}
