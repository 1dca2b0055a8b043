/*
 * Translates the engine's graphics enums into OpenTK OpenGL ES values and wraps the shader and
 * program info-log queries. Each converter is a standalone switch with no shared state, so the
 * methods can be called in any order. Every converter except BufferMapMode2Gl throws
 * NotSupportedException for a value it does not list; BufferMapMode2Gl returns an empty mask
 * instead. Format2Gl and PixelType2Gl give the format half and the type half for the same
 * SurfaceFormat. MinFilter2Gl and MagFilter2Gl split one TextureFilter into the two GL filter
 * settings. A few results come from the ES 3.0 enums, or from the All enum cast to the ES 2.0
 * type.
 */
using System;
using System.Text;

using OpenTK.Graphics.ES20;

using Evtero.Graphics;
using Evtero.Graphics.States;

namespace Evtero.Internal.OpenGL
{
    internal static class OpenGlHelper
    {
        public static void ShaderSource(int id, string source)
        {
            // Sets this string as the shader's single source; the null lengths array makes GL read
            // the string up to its terminator instead of a given length.
            GL.ShaderSource(id, 1, new[] { source }, (int[])null);
        }

        public static string GetShaderInfoLog(int id)
        {
            string infoLog = string.Empty;
            // The log length is queried first so the buffer can be sized. A length of 0 means
            // there is no log, so the empty string is returned without a second GL call.
            GL.GetShader(id, ShaderParameter.InfoLogLength, out int length);
            if (length > 0)
            {
                var output = new StringBuilder(length);
                // The length passed in counts GL's terminating null; the out argument is then
                // overwritten with the number of characters actually written.
                GL.GetShaderInfoLog(id, length, out length, output);
                infoLog = output.ToString();
            }

            return infoLog;
        }

        public static string GetProgramInfoLog(int id)
        {
            string infoLog = string.Empty;
            // Same two-step query as GetShaderInfoLog, made against a program object instead of a
            // shader.
            GL.GetProgram(id, ProgramParameter.InfoLogLength, out int length);
            if (length > 0)
            {
                var output = new StringBuilder(length);
                GL.GetProgramInfoLog(id, length, out length, output);
                infoLog = output.ToString();
            }

            return infoLog;
        }

        /// <summary>
        /// Only StaticDraw and DynamicDraw have a GL counterpart here; any other usage throws.
        /// </summary>
        public static BufferUsage BufferUsage2Gl(Graphics.Buffers.BufferUsage usage)
        {
            switch (usage)
            {
                case Graphics.Buffers.BufferUsage.StaticDraw: return BufferUsage.StaticDraw;
                case Graphics.Buffers.BufferUsage.DynamicDraw: return BufferUsage.DynamicDraw;
                default: throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Index buffers bind to the element array target and vertex buffers to the array target;
        /// this target is what later GL.BindBuffer calls use.
        /// </summary>
        public static BufferTarget BufferType2Gl(Graphics.Buffers.BufferType type)
        {
            switch (type)
            {
                case Graphics.Buffers.BufferType.IndexBuffer: return BufferTarget.ElementArrayBuffer;
                case Graphics.Buffers.BufferType.VertexBuffer: return BufferTarget.ArrayBuffer;
                default: throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Builds an ES 3.0 access mask by OR-ing bits onto zero; for example, ReadWrite yields
        /// MapReadBit | MapWriteBit.
        /// </summary>
        public static OpenTK.Graphics.ES30.BufferAccessMask BufferMapMode2Gl(Graphics.Buffers.BufferMapMode mapMode)
        {
            var mask = (OpenTK.Graphics.ES30.BufferAccessMask)0;
            switch (mapMode)
            {
                case Graphics.Buffers.BufferMapMode.Read: mask |= OpenTK.Graphics.ES30.BufferAccessMask.MapReadBit; break;
                case Graphics.Buffers.BufferMapMode.Write: mask |= OpenTK.Graphics.ES30.BufferAccessMask.MapWriteBit; break;
                case Graphics.Buffers.BufferMapMode.ReadWrite: mask |= OpenTK.Graphics.ES30.BufferAccessMask.MapReadBit | OpenTK.Graphics.ES30.BufferAccessMask.MapWriteBit; break;
                // The invalidate bit lets GL drop the buffer's previous contents, so the mapped
                // memory starts undefined.
                case Graphics.Buffers.BufferMapMode.DiscardWire: mask |= OpenTK.Graphics.ES30.BufferAccessMask.MapWriteBit | OpenTK.Graphics.ES30.BufferAccessMask.MapInvalidateBufferBit; break;
                // The unsynchronized bit lets GL skip waiting for pending use of the buffer before
                // mapping it.
                case Graphics.Buffers.BufferMapMode.DiscardWireUnsynchronized: mask |= OpenTK.Graphics.ES30.BufferAccessMask.MapWriteBit | OpenTK.Graphics.ES30.BufferAccessMask.MapUnsynchronizedBit; break;
            }

            // A mode with no case falls through here and returns an empty mask rather than
            // throwing.
            return mask;
        }

        /// <summary>
        /// The packed 16-bit formats use the plain Rgb or Rgba format, because their packed pixel
        /// type from PixelType2Gl fixes the bit layout. For example, Bgr565 becomes Rgb with
        /// UnsignedShort565, and Bgr32 becomes Rgba with four unsigned bytes.
        /// </summary>
        public static PixelFormat Format2Gl(SurfaceFormat format)
        {
            switch (format)
            {
                case SurfaceFormat.Bgr565: return PixelFormat.Rgb;
                case SurfaceFormat.Bgra4444:
                case SurfaceFormat.Bgr32:
                case SurfaceFormat.Bgra5551:
                    return PixelFormat.Rgba;
                case SurfaceFormat.Luminance8: return PixelFormat.Luminance;
                case SurfaceFormat.Alpha8:
                    return PixelFormat.Alpha;
                case SurfaceFormat.Bgra32:
                    // Bgra32 uses the BGRA extension constant, cast from All, so the bytes are
                    // read in their stored order; the driver has to support that extension.
                    return (PixelFormat)All.BgraExt;
                case SurfaceFormat.R8:
                    return PixelFormat.RedExt;
                case SurfaceFormat.Rg8:
                    return (PixelFormat)All.RgExt;
                case SurfaceFormat.Depth24Stencil8:
                    // The combined depth-stencil format comes from the OES extension constant and
                    // pairs with UnsignedInt248Oes in PixelType2Gl.
                    return (PixelFormat)All.DepthStencilOes;
                case SurfaceFormat.Depth16:
                    return PixelFormat.DepthComponent;
                default: throw new NotSupportedException();
            }
        }

        public static PixelType PixelType2Gl(SurfaceFormat format)
        {
            switch (format)
            {
                case SurfaceFormat.Bgr32:
                case SurfaceFormat.Bgra32:
                case SurfaceFormat.Luminance8:
                case SurfaceFormat.Alpha8:
                    return PixelType.UnsignedByte;
                case SurfaceFormat.Bgr565:
                    return PixelType.UnsignedShort565;
                case SurfaceFormat.Bgra4444:
                    return PixelType.UnsignedShort4444;
                case SurfaceFormat.Bgra5551:
                    return PixelType.UnsignedShort5551;
                // The DXT and PVR formats get UnsignedByte here but have no case in Format2Gl,
                // which throws for them.
                case SurfaceFormat.Dxt1:
                case SurfaceFormat.DxtAlpha1:
                case SurfaceFormat.DxtAlpha234:
                case SurfaceFormat.PvrAlpha2:
                    return PixelType.UnsignedByte;
                case SurfaceFormat.R8:
                case SurfaceFormat.Rg8:
                    return PixelType.UnsignedByte;
                case SurfaceFormat.Depth24Stencil8:
                    // Packs 24 bits of depth and 8 bits of stencil into one 32-bit value per
                    // pixel.
                    return (PixelType)All.UnsignedInt248Oes;
                case SurfaceFormat.Depth16:
                    return PixelType.UnsignedShort;
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// The source and destination lists differ. The source side accepts DestinationColor and
        /// InverseDestinationColor, the destination side accepts SourceColor and
        /// InverseSourceColor, and any other factor throws.
        /// </summary>
        public static BlendingFactorSrc BlendFactorSrc2Gl(BlendFactor factor)
        {
            switch (factor)
            {
                case BlendFactor.One: return BlendingFactorSrc.One;
                case BlendFactor.Zero: return BlendingFactorSrc.Zero;
                case BlendFactor.DestinationAlpha: return BlendingFactorSrc.DstAlpha;
                case BlendFactor.InverseDestinationAlpha: return BlendingFactorSrc.OneMinusDstAlpha;
                case BlendFactor.InverseDestinationColor: return BlendingFactorSrc.OneMinusDstColor;
                case BlendFactor.InverseSourceAlpha: return BlendingFactorSrc.OneMinusSrcAlpha;
                case BlendFactor.SourceAlpha: return BlendingFactorSrc.SrcAlpha;
                case BlendFactor.DestinationColor: return BlendingFactorSrc.DstColor;
                default: throw new NotSupportedException();
            }
        }

        public static BlendingFactorDest BlendFactorDst2Gl(BlendFactor factor)
        {
            switch (factor)
            {
                case BlendFactor.One: return BlendingFactorDest.One;
                case BlendFactor.Zero: return BlendingFactorDest.Zero;
                case BlendFactor.DestinationAlpha: return BlendingFactorDest.DstAlpha;
                case BlendFactor.SourceAlpha: return BlendingFactorDest.SrcAlpha;
                case BlendFactor.SourceColor: return BlendingFactorDest.SrcColor;
                case BlendFactor.InverseDestinationAlpha: return BlendingFactorDest.OneMinusDstAlpha;
                case BlendFactor.InverseSourceColor: return BlendingFactorDest.OneMinusSrcColor;
                case BlendFactor.InverseSourceAlpha: return BlendingFactorDest.OneMinusSrcAlpha;
                default: throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Only 8-bit and 16-bit indices are mapped, so an index buffer can hold at most 65536
        /// distinct vertex numbers.
        /// </summary>
        public static DrawElementsType IndexSize2Gl(Graphics.Buffers.IndexSize size)
        {
            switch (size)
            {
                case Graphics.Buffers.IndexSize.ByteIndex: return DrawElementsType.UnsignedByte;
                case Graphics.Buffers.IndexSize.WordIndex: return DrawElementsType.UnsignedShort;
                default: throw new NotSupportedException();
            }
        }

        public static BeginMode PrimitiveType2Gl(Graphics.PrimitiveType type)
        {
            switch (type)
            {
                case Graphics.PrimitiveType.LineList: return BeginMode.Lines;
                case Graphics.PrimitiveType.LineStrip: return BeginMode.LineStrip;
                case Graphics.PrimitiveType.TriangleStrip: return BeginMode.TriangleStrip;
                case Graphics.PrimitiveType.TriangleList: return BeginMode.Triangles;
                default: throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Every filter maps to a mipmapped minification filter. The first part of the GL name
        /// picks the filter within a level and the second picks the filter between levels; for
        /// example, MipLinear gives NearestMipmapLinear.
        /// </summary>
        public static TextureMinFilter MinFilter2Gl(TextureFilter filter)
        {
            switch (filter)
            {
                case TextureFilter.Linear: return TextureMinFilter.LinearMipmapLinear;
                case TextureFilter.LinearMipPoint: return TextureMinFilter.LinearMipmapNearest;
                case TextureFilter.MipLinear: return TextureMinFilter.NearestMipmapLinear;
                case TextureFilter.Point: return TextureMinFilter.NearestMipmapNearest;
                default: throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Magnification has no mip levels, so only the within-level part is kept: Linear and
        /// LinearMipPoint give Linear, while Point and MipLinear give Nearest.
        /// </summary>
        public static TextureMagFilter MagFilter2Gl(TextureFilter filter)
        {
            switch (filter)
            {
                case TextureFilter.Linear:
                case TextureFilter.LinearMipPoint:
                    return TextureMagFilter.Linear;
                case TextureFilter.Point:
                case TextureFilter.MipLinear:
                    return TextureMagFilter.Nearest;
                default:
                    throw new NotSupportedException();
            }
        }

        public static TextureWrapMode AddressMode2Gl(TextureAddressMode addressMode)
        {
            switch (addressMode)
            {
                case TextureAddressMode.Clamp: return TextureWrapMode.ClampToEdge;
                case TextureAddressMode.Wrap: return TextureWrapMode.Repeat;
                // MirroredRepeat is taken from All and cast to the wrap-mode type.
                case TextureAddressMode.Mirror: return (TextureWrapMode)All.MirroredRepeat;
                default: throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Gives the same mapping as CompareFunc2StencilGl; the two methods exist separately
        /// because GL uses distinct enum types for depth and stencil.
        /// </summary>
        public static DepthFunction CompareFunc2DepthGl(CompareFunction function)
        {
            switch (function)
            {
                case CompareFunction.Always: return DepthFunction.Always;
                case CompareFunction.Equal: return DepthFunction.Equal;
                case CompareFunction.Less: return DepthFunction.Less;
                case CompareFunction.LessEqual: return DepthFunction.Lequal;
                case CompareFunction.Greater: return DepthFunction.Greater;
                case CompareFunction.GreaterEqual: return DepthFunction.Gequal;
                case CompareFunction.Never: return DepthFunction.Never;
                case CompareFunction.NotEqual: return DepthFunction.Notequal;
                default: throw new NotSupportedException();
            }
        }

        public static StencilFunction CompareFunc2StencilGl(CompareFunction function)
        {
            switch (function)
            {
                case CompareFunction.Always: return StencilFunction.Always;
                case CompareFunction.Equal: return StencilFunction.Equal;
                case CompareFunction.Less: return StencilFunction.Less;
                case CompareFunction.LessEqual: return StencilFunction.Lequal;
                case CompareFunction.Greater: return StencilFunction.Greater;
                case CompareFunction.GreaterEqual: return StencilFunction.Gequal;
                case CompareFunction.Never: return StencilFunction.Never;
                case CompareFunction.NotEqual: return StencilFunction.Notequal;
                default: throw new NotSupportedException();
            }
        }

        /// <summary>
        /// GL's Incr and Decr clamp at the ends of the stencil range instead of wrapping around.
        /// </summary>
        public static StencilOp StencilOperation2Gl(StencilOperation operation)
        {
            switch (operation)
            {
                case StencilOperation.Keep: return StencilOp.Keep;
                case StencilOperation.Decrement: return StencilOp.Decr;
                case StencilOperation.Increment: return StencilOp.Incr;
                case StencilOperation.Invert: return StencilOp.Invert;
                case StencilOperation.Replace: return StencilOp.Replace;
                case StencilOperation.Zero: return StencilOp.Zero;
                default: throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Returns the ES 3.0 enum, which includes the Min and Max equations.
        /// </summary>
        public static OpenTK.Graphics.ES30.BlendEquationMode BlendFunction2Gl(BlendFunction eq)
        {
            switch (eq)
            {
                case BlendFunction.Add: return OpenTK.Graphics.ES30.BlendEquationMode.FuncAdd;
                case BlendFunction.Subtract: return OpenTK.Graphics.ES30.BlendEquationMode.FuncSubtract;
                case BlendFunction.ReverseSubtract: return OpenTK.Graphics.ES30.BlendEquationMode.FuncReverseSubtract;
                case BlendFunction.Max: return OpenTK.Graphics.ES30.BlendEquationMode.Max;
                case BlendFunction.Min: return OpenTK.Graphics.ES30.BlendEquationMode.Min;
                default: throw new NotSupportedException();
            }
        }

        public static CullFaceMode CullMode2Gl(CullMode cullMode)
        {
            switch (cullMode)
            {
                case CullMode.CullCounterClockwiseFace: return CullFaceMode.Back;
                case CullMode.None:
                case CullMode.CullClockwiseFace: return CullFaceMode.Front;
                default: throw new NotSupportedException();
            }
        }
    }
}
