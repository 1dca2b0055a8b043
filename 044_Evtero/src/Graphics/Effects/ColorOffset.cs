/*
 * Draws with the default program plus the ColorOffset define. It uploads the whole
 * DefaultProgramParams block, of which only Color is ever set here, so the other fields keep their
 * default values.
 */
namespace Evtero.Graphics.Effects
{
    /// <summary>
    /// Adds a colour to every drawn pixel, through the uber program's colour-offset path.
    /// </summary>
    public class ColorOffset : Effect, IColorOffset
    {
        public static readonly uint InterfaceMask = EffectRegistrator.DefaultEffectRegistrator.ColorOffsetInterface;
        public static readonly new int IntType = EffectRegistrator.DefaultEffectRegistrator.ColorOffsetIntType;

        private DefaultProgramParams _parameters;

        public ColorOffset(RenderSupport renderSupport) : base(renderSupport, IntType, InterfaceMask)
        {
        }

        /// <summary>
        /// The colour is copied into the parameter block and reaches the program at the next Begin.
        /// </summary>
        public void SetColor(ref ColorF color) => _parameters.Color = color;

        public override AbstractProgram Begin(IDeviceContext context, ulong defs)
        {
            var texture = context.Textures[0];
            AbstractProgram program = GetProgram(ProgramTypes.Default,
                (texture?.ProgramDefines ?? 2ul) | defs | ProgramDefines.ColorOffset);
            context.SetData(program, ref _parameters);
            return program;
        }

        public override void End(IDeviceContext context)
        {
        }

        public override bool Equals(Effect other)
        {
            // Equality rests on Color alone, the only value this effect ever changes.
            return other is ColorOffset effect && ColorF.Equals(in effect._parameters.Color, in _parameters.Color);
        }
    }
}
