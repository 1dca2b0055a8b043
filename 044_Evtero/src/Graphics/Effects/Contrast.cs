namespace Evtero.Graphics.Effects
{
    /// <summary>
    /// Scales every colour channel's distance from mid-grey by ContrastScale (1 changes nothing).
    /// </summary>
    public class Contrast : Effect, IContrast
    {
        public static readonly uint InterfaceMask = EffectRegistrator.DefaultEffectRegistrator.ContrastInterface;
        public static readonly new int IntType = EffectRegistrator.DefaultEffectRegistrator.ContrastIntType;

        private float _contrastScale;

        public Contrast(RenderSupport renderSupport) : base(renderSupport, IntType, InterfaceMask)
        {
            _contrastScale = 1f;
        }

        public float ContrastScale
        {
            get => _contrastScale;
            set => _contrastScale = value;
        }

        /// <summary>
        /// The offset that keeps mid-grey in place when a channel c becomes c * contrast + offset,
        /// as a Flash contrast matrix does: 0.5 * (1 - contrast). Contrast 1 gives 0, 2 gives -0.5.
        /// </summary>
        public static float FlashMiddlePoint(float contrast)
        {
            return 0.5f * (1f - contrast);
        }

        public override AbstractProgram Begin(IDeviceContext context, ulong defs)
        {
            var texture = context.Textures[0];
            AbstractProgram program = GetProgram(ProgramTypes.Contrast, (texture?.ProgramDefines ?? 2ul) | defs);
            context.SetData(program, ref _contrastScale);
            return program;
        }

        public override void End(IDeviceContext context)
        {
        }

        public override bool Equals(Effect other)
        {
            return other is Contrast effect && effect._contrastScale == _contrastScale;
        }
    }
}
