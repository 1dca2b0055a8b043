/*
 * Managed mirrors of libwebp's decoding types, with fields in the library's order so that a
 * pointer to them can go to the native decoder; WebpImage picks a colour mode for the output and
 * fills the scaling options.
 */
using System;

namespace Evtero.Images
{
    /// <summary>
    /// Colour layout libwebp decodes into (its WEBP_CSP_MODE); the lower-case ones premultiply.
    /// </summary>
    public enum WEBP_CSP_MODE
    {
        MODE_RGB = 0,
        MODE_RGBA = 1,
        MODE_BGR = 2,
        MODE_BGRA = 3,
        MODE_ARGB = 4,
        MODE_RGBA_4444 = 5,
        MODE_RGB_565 = 6,
        MODE_rgbA = 7,
        MODE_bgrA = 8,
        MODE_Argb = 9,
        MODE_rgbA_4444 = 10,
        MODE_YUV = 11,
        MODE_YUVA = 12,
        MODE_LAST = 13
    }

    /// <summary>
    /// libwebp's planar output buffer.
    /// </summary>
    public struct WebPYUVABuffer
    {
        /// <summary>
        /// One pointer, stride and size for each plane; the sizes are UIntPtr so that they match
        /// the width of the native size type.
        /// </summary>
        public IntPtr y;
        public IntPtr u;
        public IntPtr v;
        public IntPtr a;
        public Int32 y_stride;
        public Int32 u_stride;
        public Int32 v_stride;
        public Int32 a_stride;
        public UIntPtr y_size;
        public UIntPtr u_size;
        public UIntPtr v_size;
        public UIntPtr a_size;
    }

    /// <summary>
    /// libwebp's decoding options (cropping, scaling, threads).
    /// </summary>
    public unsafe struct WebPDecoderOptions
    {
        public Int32 bypass_filtering;
        public Int32 no_fancy_upsampling;
        public Int32 use_cropping;
        public Int32 crop_left;
        public Int32 crop_top;
        public Int32 crop_width;
        public Int32 crop_height;
        public Int32 use_scaling;
        public Int32 scaled_width;
        public Int32 scaled_height;
        public Int32 use_threads;
        public Int32 dithering_strength;
        public Int32 flip;
        public Int32 alpha_dithering_strength;
        /// <summary>
        /// Padding that keeps the struct at the size the library expects; a fixed buffer needs the
        /// unsafe struct.
        /// </summary>
        public fixed UInt32 pad[5];
    }
}
