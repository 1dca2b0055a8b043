/*
 * Feeds a single saturation scale float to program type 4. The value starts at 1 and is the only
 * state that Equals compares.
 */
namespace Evtero.Graphics.Effects
{
    public class Saturation : Effect, ISaturation
    {
        public const float RWeight = 0.299f;
        public const float GWeight = 0.587f;
        public const float BWeight = 0.114f;

        public static readonly uint InterfaceMask = EffectRegistrator.DefaultEffectRegistrator.SaturationInterface;
        public static readonly int IntType = EffectRegistrator.DefaultEffectRegistrator.SaturationIntType;

        private float _saturationScale;

        public Saturation(RenderSupport renderSupport) : base(renderSupport, IntType, InterfaceMask)
        {
            _saturationScale = 1f;
        }

        public float SaturationScale
        {
            get => _saturationScale;
            set => _saturationScale = value;
        }

        public override AbstractProgram Begin(IDeviceContext context, ulong defs)
        {
            var texture = context.Textures[0];
            AbstractProgram program = GetProgram(4,
                (texture?.ProgramDefines ?? 2ul) | defs);
            // The float field itself is passed by reference as the program data; no parameter
            // struct is involved.
            context.SetData(program, ref _saturationScale);
            return program;
        }

        public override void End(IDeviceContext context)
        {
        }

        public override bool Equals(Effect other)
        {
            Saturation effect = other as Saturation;
            // Exact float comparison, so a NaN scale makes Equals false for every other instance.
            return effect != null && effect._saturationScale == _saturationScale;
        }
    }
}
