namespace Evtero.Graphics.Effects
{
    /// <summary>
    /// One pass of a separable blur: Radius taps to each side along Mode's axis, spaced
    /// RadiusMultiplier texels apart. With Function Replace the result is Color with the blurred
    /// alpha (times AlphaMultiplier), as for glows and shadows.
    /// </summary>
    public class Blur : Effect, IBlur
    {
        public static readonly uint InterfaceMask = EffectRegistrator.DefaultEffectRegistrator.BlurInterface;
        public static readonly new int IntType = EffectRegistrator.DefaultEffectRegistrator.BlurIntType;

        /// <summary>
        /// The blur program has taps for radii 1 to 7.
        /// </summary>
        public int MaxBlurRadius => 7;

        private BlurParameters _parameters;
        private int _radius;
        private Color _color;

        public Blur(RenderSupport renderSupport) : base(renderSupport, IntType, InterfaceMask)
        {
            RadiusMultiplier = 1f;
            _radius = 1;
            Mode = BlurMode.Horizontal;
            Function = TextureFunction.Modulate;
            Color = Color.White;
            AlphaMultiplier = 1f;
        }

        public float RadiusMultiplier { get; set; }

        public int Radius
        {
            get => _radius;
            set => _radius = value < 0 ? 0 : value > MaxBlurRadius ? MaxBlurRadius : value;
        }

        public BlurMode Mode { get; set; }

        public TextureFunction Function { get; set; }

        public Color Color
        {
            get => _color;
            set
            {
                _color = value;
                _parameters.Color = ColorF.From(in value);
            }
        }

        public float AlphaMultiplier
        {
            get => _parameters.AlphaMultiplier;
            set => _parameters.AlphaMultiplier = value;
        }

        public override AbstractProgram Begin(IDeviceContext context, ulong defs)
        {
            var texture = context.Textures[0];
            // Radius n turns on the n tap bits from Radius1 up.
            defs |= ((1ul << _radius) - 1ul) * BlurProgramDefines.Radius1;
            if (Function == TextureFunction.Replace)
                defs |= BlurProgramDefines.Replace;
            // The step between taps, in texture coordinates, along the blurred axis only.
            float inverseWidth = texture?.InverseWidth ?? 0f;
            float inverseHeight = texture?.InverseHeight ?? 0f;
            _parameters.BlurSize = Mode == BlurMode.Horizontal
                ? new Vector2D(RadiusMultiplier * inverseWidth, 0f)
                : new Vector2D(0f, RadiusMultiplier * inverseHeight);
            AbstractProgram program = GetProgram(ProgramTypes.Blur, (texture?.ProgramDefines ?? 2ul) | defs);
            context.SetData(program, ref _parameters);
            return program;
        }

        public override void End(IDeviceContext context)
        {
        }

        public override bool Equals(Effect other)
        {
            return other is Blur effect && effect._radius == _radius && effect.Mode == Mode &&
                   effect.Function == Function && effect.RadiusMultiplier == RadiusMultiplier &&
                   effect._color == _color && effect.AlphaMultiplier == AlphaMultiplier;
        }
    }
}
