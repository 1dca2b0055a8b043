/*
 * Describes shader programs. ProgramDefines gives each feature one bit of a 64-bit mask,
 * ProgramSamplers numbers sampler slots 0 to 7, and ProgramTypes numbers program kinds 0 to 11.
 * ProgramDescription holds a Type from ProgramTypes next to Defines, an OR of ProgramDefines bits.
 */
using System;

namespace Evtero.Graphics
{
    public static class ProgramDefines
    {
        /// <summary>
        /// The bits start at 0x2000, so bits 0 to 12 are not taken by these constants.
        /// SdfProgramDefines uses 0x2000, 0x4000 and 0x8000, the same values as ColorModulate,
        /// ColorAdd and ColorReplace.
        /// </summary>
        public const UInt64 ColorModulate = 0x0000_0000_0000_2000;

        public const UInt64 ColorAdd = 0x0000_0000_0000_4000;

        public const UInt64 ColorReplace = 0x0000_0000_0000_8000;

        public const UInt64 Color1Modulate = 0x0000_0000_0001_0000;

        public const UInt64 Color1Add = 0x0000_0000_0002_0000;

        public const UInt64 Color2Modulate = 0x0000_0000_0004_0000;

        public const UInt64 Color2Add = 0x0000_0000_0008_0000;

        public const UInt64 Color3Modulate = 0x0000_0000_0010_0000;

        public const UInt64 Color3Add = 0x0000_0000_0020_0000;

        public const UInt64 ColorAdjust = 0x0000_0000_0040_0000;

        public const UInt64 Mask = 0x0000_0000_0080_0000;

        public const UInt64 YuvTexturing = 0x0000_0000_0100_0000;

        public const UInt64 YuvAlpha = 0x0000_0000_0200_0000;

        public const UInt64 ColorOffset = 0x0000_0000_0400_0000;

        public const UInt64 MultiMask1 = 0x0000_0000_0800_0000;

        public const UInt64 MultiMask2 = 0x0000_0000_1000_0000;

        public const UInt64 MultiMask3 = 0x0000_0000_2000_0000;

        public const UInt64 MultiMask4 = 0x0000_0000_4000_0000;

        /// <summary>
        /// MultiMaskAll is 0x7800_0000, the OR of MultiMask1 to MultiMask4: 0x0800_0000 +
        /// 0x1000_0000 + 0x2000_0000 + 0x4000_0000.
        /// </summary>
        public const UInt64 MultiMaskAll = 0x0000_0000_7800_0000;

        /// <summary>
        /// MultiMaskAdd at 0x8000_0000 is the last value that fits in 32 bits; from MultiMaskMult
        /// on, the bits need the 64-bit type.
        /// </summary>
        public const UInt64 MultiMaskAdd = 0x0000_0000_8000_0000;

        public const UInt64 MultiMaskMult = 0x0000_0001_0000_0000;

        public const UInt64 MultiMaskXor = 0x0000_0002_0000_0000;

        public const UInt64 Texturing2 = 0x0000_0004_0000_0000;

        public const UInt64 Texturing3 = 0x0000_0008_0000_0000;

        public const UInt64 Texturing4 = 0x0000_0010_0000_0000;

        public const UInt64 Displacement = 0x0000_0020_0000_0000;

        public const UInt64 EdgeMask = 0x0000_0040_0000_0000;

        public const UInt64 YuvBiPlanarTexturing = 0x0000_0080_0000_0000;

        public const UInt64 ExternalTexturing = 0x0000_0100_0000_0000;

        /// <summary>
        /// RenderTarget4 is bit 41, the highest define here.
        /// </summary>
        public const UInt64 RenderTarget4 = 0x0000_0200_0000_0000;
    }

    public static class ProgramSamplers
    {
        public const int Texture1Sampler = 0;

        public const int USampler = 1;

        public const int VSampler = 2;

        public const int ASampler = 3;

        public const int MaskSampler = 4;

        public const int Texture2Sampler = 5;

        public const int Texture3Sampler = 6;

        public const int Texture4Sampler = 7;
    }

    public static class ProgramTypes
    {
        public const int Base = 0;

        public const int Default = 1;

        public const int Brightness = 2;

        public const int Contrast = 3;

        public const int Saturation = 4;

        public const int Hue = 5;

        public const int Blur = 6;

        public const int Occlusion = 7;

        public const int Lightmap = 8;

        public const int MultiLight3D = 9;

        public const int SignedDistanceField = 10;

        /// <summary>
        /// User is 11, one past the last built-in type.
        /// </summary>
        public const int User = 11;
    }

    public struct ProgramDescription
    {
        public UInt64 Defines;

        public int Type;
    }
}
