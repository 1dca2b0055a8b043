/*
 * Gives the uber program's feature bits names of their own, each an alias of an existing
 * CommonDefines or ProgramDefines constant, so every name holds exactly the value of the constant
 * it repeats.
 */
namespace Evtero.Graphics.Effects
{
    /// <summary>
    /// Feature bits of the uber program (ProgramTypes.Default) that the joint effects set.
    /// </summary>
    public static class UberProgramDefines
    {
        /// <summary>
        /// Being const, these values are compiled into the code that uses them, so changing a
        /// source constant needs that code rebuilt too.
        /// </summary>
        public const ulong VertexColor = CommonDefines.Coloring;
        public const ulong ModulateTextureFunction = ProgramDefines.ColorModulate;
        public const ulong AddTextureFunction = ProgramDefines.ColorAdd;
        public const ulong ColorAdjust = ProgramDefines.ColorAdjust;
        public const ulong YuvConversion = ProgramDefines.YuvTexturing;
        public const ulong A8Texture = ProgramDefines.YuvAlpha;
        public const ulong ColorOffset = ProgramDefines.ColorOffset;
        public const ulong Yuv420BiPlanar = ProgramDefines.YuvBiPlanarTexturing;
        public const ulong ExternalTexture = ProgramDefines.ExternalTexturing;
    }
}
