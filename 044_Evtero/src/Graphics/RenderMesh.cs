/*
 * Declares rendering enums and plain data structs: graphics APIs, surface formats, and render
 * passes pairing a material or material description with an effect. It also declares a RenderQuad
 * of eight floats and a generic indexed mesh.
 */
namespace Evtero.Graphics
{
    public enum RenderingApi
    {
        Null, OpenGlEs, OpenGl, DirectX11, Metal
    }

    public enum SurfaceFormat
    {
        /// <summary>
        /// Count is 26, the number of formats from Unknown to Argb.
        /// </summary>
        Unknown, Rgba8888, Bgra8888, Rgb565, Rgba4444, Argb4444, Rgba5551, Argb1555, RgbPvrtc2, RgbaPvrtc2, RgbPvrtc4, RgbaPvrtc4, Luminance, Alpha, R8, Rg88, Yuv, D24S8, D16, Dxt1, DxtAlpha1, DxtAlpha234, Color128bpp, Rgb, Bgr, Argb, Count,

        // The names the platform and OpenGL code use for the same formats.
        None = Unknown, Color = Rgba8888, Bgr32 = Rgba8888, Bgra32 = Bgra8888, Bgra8UNorm = Bgra8888,
        /// <summary>
        /// Each alias has the same value as its target, so, for example, Bgr565 and Rgb565 compare
        /// equal, and a switch cannot have case labels for both.
        /// </summary>
        Bgr565 = Rgb565, Bgra4444 = Rgba4444, Bgra5551 = Rgba5551, Luminance8 = Luminance, Alpha8 = Alpha,
        Rg8 = Rg88, Depth24Stencil8 = D24S8, DepthStencil = D24S8, Depth16 = D16, Depth = D16,
        PvrAlpha2 = RgbaPvrtc2, Dxt3 = DxtAlpha234, Rgba = Rgba8888, Bgra = Bgra8888, Rgba32 = Rgba8888
    }

    public struct RenderPassDescription
    {
        public MaterialDescription MaterialDescription;

        public Effects.Effect Effect;
    }

    public struct RenderPass
    {
        public Material Material;

        public Effects.Effect Effect;
    }

    public struct RenderQuad
    {
        public float X1;

        public float Y1;

        public float X2;

        public float Y2;

        public float U1;

        public float V1;

        public float U2;

        public float V2;        
    }

    public struct RenderMesh<TIndex, TVertex>
    {
        public PrimitiveType PrimitiveType;

        public TIndex[] Indices;

        public TVertex[] Vertices;
    }
}
