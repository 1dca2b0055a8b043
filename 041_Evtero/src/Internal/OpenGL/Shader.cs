/*
 * Maps program-key bits to the define names the shader programs test, as constants aliased onto
 * CommonDefines and ProgramDefines. Callers can build keys with either naming. Several names share
 * one bit: DefinePosition with DefinePosition3D, DefineModulate with FlagModulate, and DefineAdd
 * with FlagAdd. OR-ing both names of a pair therefore sets a single bit.
 */
using Evtero.Graphics;

namespace Evtero.Internal.OpenGL
{
    /// <summary>
    /// The define bits of a program key, under the names the shader programs test: the low bits
    /// of CommonDefines (how a texture is sampled, which attributes a vertex has), the blur radius
    /// bits from CommonDefines.User up, and the uber program's feature bits of ProgramDefines.
    /// </summary>
    public static class Shader
    {
        public const ulong DefineTexture = CommonDefines.Texturing;
        public const ulong DefineTintColor = CommonDefines.Coloring;
        public const ulong DefinePremultiplyAlpha = CommonDefines.PremultAlpha;
        public const ulong DefineAlphaTexture = CommonDefines.AlphaTexture;
        public const ulong DefineGeneratedMipmaps = CommonDefines.Mips;
        public const ulong DefineInstancing = CommonDefines.Instancing;
        public const ulong DefineRenderTarget = CommonDefines.RenderTarget;
        public const ulong DefinePosition3D = CommonDefines.Position3D;
        /// <summary>
        /// Holds the same value as DefinePosition3D, so a key cannot tell the two names apart.
        /// </summary>
        public const ulong DefinePosition = CommonDefines.Position3D;
        public const ulong DefineTextureUv = CommonDefines.Uv;
        public const ulong DefineAttributeNormal = CommonDefines.Normals;
        public const ulong DefineAttributeTangent = CommonDefines.Tangent;
        public const ulong DefineAttributeColor = CommonDefines.Color;

        // One bit per blur tap radius, from the first program-specific bit (LightMap sets them
        // the same way: radius n sets the n bits from CommonDefines.User).
        public const ulong DefineRadius1 = CommonDefines.User;
        /// <summary>
        /// Each radius bit is the previous one shifted left once, so the seven radii take seven
        /// consecutive bits. For example, radius 3 sets DefineRadius1 through DefineRadius3, which
        /// is User * 7.
        /// </summary>
        public const ulong DefineRadius2 = CommonDefines.User << 1;
        public const ulong DefineRadius3 = CommonDefines.User << 2;
        public const ulong DefineRadius4 = CommonDefines.User << 3;
        public const ulong DefineRadius5 = CommonDefines.User << 4;
        public const ulong DefineRadius6 = CommonDefines.User << 5;
        public const ulong DefineRadius7 = CommonDefines.User << 6;

        public const ulong DefineModulate = ProgramDefines.ColorModulate;
        public const ulong DefineAdd = ProgramDefines.ColorAdd;
        public const ulong DefineReplace = ProgramDefines.ColorReplace;
        /// <summary>
        /// FlagModulate and FlagAdd repeat DefineModulate and DefineAdd. The numbered Flag pairs
        /// that follow map to the Color1 to Color3 modulate and add bits.
        /// </summary>
        public const ulong FlagModulate = ProgramDefines.ColorModulate;
        public const ulong FlagAdd = ProgramDefines.ColorAdd;
        public const ulong FlagModulate1 = ProgramDefines.Color1Modulate;
        public const ulong FlagAdd1 = ProgramDefines.Color1Add;
        public const ulong FlagModulate2 = ProgramDefines.Color2Modulate;
        public const ulong FlagAdd2 = ProgramDefines.Color2Add;
        public const ulong FlagModulate3 = ProgramDefines.Color3Modulate;
        public const ulong FlagAdd3 = ProgramDefines.Color3Add;
        public const ulong DefineColorAdjust = ProgramDefines.ColorAdjust;
        public const ulong DefineMask = ProgramDefines.Mask;
        public const ulong DefineYuvTexturing = ProgramDefines.YuvTexturing;
        public const ulong DefineYuvAlphaMapping = ProgramDefines.YuvAlpha;
        public const ulong DefineColoringOffset = ProgramDefines.ColorOffset;
        /// <summary>
        /// DefineMask1 to DefineMask4 map to the MultiMask1 to MultiMask4 bits, which are separate
        /// from the single DefineMask bit.
        /// </summary>
        public const ulong DefineMask1 = ProgramDefines.MultiMask1;
        public const ulong DefineMask2 = ProgramDefines.MultiMask2;
        public const ulong DefineMask3 = ProgramDefines.MultiMask3;
        public const ulong DefineMask4 = ProgramDefines.MultiMask4;
        public const ulong DefineMultimaskAdd = ProgramDefines.MultiMaskAdd;
        public const ulong DefineMultimaskMul = ProgramDefines.MultiMaskMult;
        public const ulong DefineMultimaskXor = ProgramDefines.MultiMaskXor;
        /// <summary>
        /// Only the second to fourth textures get flags here; the first texture is DefineTexture
        /// from CommonDefines.
        /// </summary>
        public const ulong FlagTexturingSecond = ProgramDefines.Texturing2;
        public const ulong FlagTexturingThird = ProgramDefines.Texturing3;
        public const ulong FlagTexturingFourth = ProgramDefines.Texturing4;
        public const ulong DefineDisplacement = ProgramDefines.Displacement;
        /// <summary>
        /// Uses the EdgeMask bit under the outline name, so keys built with either name refer to
        /// one bit.
        /// </summary>
        public const ulong DefineOutline = ProgramDefines.EdgeMask;
        public const ulong DefineYuvBiplanarTexturing = ProgramDefines.YuvBiPlanarTexturing;
        public const ulong DefineExternalTexturing = ProgramDefines.ExternalTexturing;
        /// <summary>
        /// Unlike DefineRenderTarget, which comes from CommonDefines, this is a separate bit in
        /// ProgramDefines.
        /// </summary>
        public const ulong DefineRenderTarget4 = ProgramDefines.RenderTarget4;
    }
}
