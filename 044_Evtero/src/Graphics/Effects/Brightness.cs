/*
 * Selects the brightness program variant for the texture in slot 0 and uploads the single float
 * factor as the program's whole parameter block.
 */
namespace Evtero.Graphics.Effects
{
    /// <summary>
    /// Adds BrightnessFactor to the red, green and blue of every drawn pixel (0 changes nothing).
    /// </summary>
    public class Brightness : Effect, IBrightness
    {
        public static readonly uint InterfaceMask = EffectRegistrator.DefaultEffectRegistrator.BrightnessInterface;
        public static readonly new int IntType = EffectRegistrator.DefaultEffectRegistrator.BrightnessIntType;

        private float _brightnessFactor;

        public Brightness(RenderSupport renderSupport) : base(renderSupport, IntType, InterfaceMask)
        {
        }

        public float BrightnessFactor
        {
            get => _brightnessFactor;
            set => _brightnessFactor = value;
        }

        public override AbstractProgram Begin(IDeviceContext context, ulong defs)
        {
            var texture = context.Textures[0];
            // With no texture in slot 0, the defines fall back to 2ul, as they do in the other
            // effects.
            AbstractProgram program = GetProgram(ProgramTypes.Brightness, (texture?.ProgramDefines ?? 2ul) | defs);
            context.SetData(program, ref _brightnessFactor);
            return program;
        }

        public override void End(IDeviceContext context)
        {
        }

        public override bool Equals(Effect other)
        {
            // Only the factor is compared, so brightness effects with equal factors can share a
            // batch.
            return other is Brightness effect && effect._brightnessFactor == _brightnessFactor;
        }
    }
}
