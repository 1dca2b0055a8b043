using Evtero.Graphics.States;

namespace Evtero.Graphics.Effects
{
    /// <summary>
    /// Moves the point each drawn texture is sampled at by a displacement map: the map's red and
    /// green, centred on one half, times Strength (in the drawn texture's coordinates). The map
    /// is placed like a mask, by SetParameters, and is bound to slot 7; the default program's
    /// DISPLACEMENT variant reads it through the fourth mask unit.
    /// </summary>
    public class Displacement : Effect, IDisplacement
    {
        public static readonly uint InterfaceMask = EffectRegistrator.DefaultEffectRegistrator.DisplacementInterface;
        public static readonly new int IntType = EffectRegistrator.DefaultEffectRegistrator.DisplacementIntType;

        private Texture2D _texture;
        private DefaultProgramParams _parameters;
        private TextureAddressMode _uAddressMode;
        private TextureAddressMode _vAddressMode;
        private SamplerState _samplerState;

        public Displacement(RenderSupport renderSupport) : base(renderSupport, IntType, InterfaceMask)
        {
            Enable = true;
            _uAddressMode = TextureAddressMode.Wrap;
            _vAddressMode = TextureAddressMode.Wrap;
        }

        /// <summary>
        /// While false, or with no map set, what is drawn is not displaced.
        /// </summary>
        public bool Enable { get; set; }

        /// <summary>
        /// How far a full-scale map value moves the sampled point, in texture coordinates.
        /// </summary>
        public float Strength
        {
            get => _parameters.Factor;
            set => _parameters.Factor = value;
        }

        /// <summary>
        /// The map scrolled by this much along both its axes (its texture coordinates); with the
        /// wrap address modes, animating it makes the displacement flow. The program takes it in
        /// the smoothStep slot, which the displacement variant has no other use for.
        /// </summary>
        public float Offset
        {
            get => _parameters.SmoothStep;
            set => _parameters.SmoothStep = value;
        }

        public TextureAddressMode UAddressMode
        {
            get => _uAddressMode;
            set
            {
                _uAddressMode = value;
                _samplerState = null;
            }
        }

        public TextureAddressMode VAddressMode
        {
            get => _vAddressMode;
            set
            {
                _vAddressMode = value;
                _samplerState = null;
            }
        }

        public Texture2D Texture => _texture;

        /// <summary>
        /// The displacement map, or null for none.
        /// </summary>
        public void SetTexture(Texture2D texture)
        {
            _texture = texture;
            if (texture != null)
            {
                _parameters.MaskUnit4.TextureInverseDimension.X = texture.InverseWidth;
                _parameters.MaskUnit4.TextureInverseDimension.Y = texture.InverseHeight;
            }
        }

        /// <summary>
        /// Places the map: the inverse of the transform is kept, as for masks.
        /// </summary>
        public void SetParameters(ref TransformOrigin2D transform)
        {
            _parameters.MaskUnit4.Position = transform.Position;
            _parameters.MaskUnit4.Origin = transform.Origin;
            Matrix2D.Invert(in transform.Transform, out _parameters.MaskUnit4.Transform);
        }

        public override AbstractProgram Begin(IDeviceContext context, ulong defs)
        {
            bool on = Enable && _texture != null;
            if (on)
            {
                defs |= ProgramDefines.Displacement;
                context.Textures[7] = _texture;
                context.SamplerStates[7] = SamplerState;
            }
            Texture texture = context.Textures[0];
            AbstractProgram program = GetProgram(ProgramTypes.Default, (texture?.ProgramDefines ?? 2ul) | defs);
            context.SetData(program, ref _parameters);
            return program;
        }

        public override void End(IDeviceContext context)
        {
            context.Textures[7] = null;
            context.SamplerStates[7] = RenderSupport.SamplerStatesManager.LinearClamp;
        }

        public override bool Equals(Effect other)
        {
            return other is Displacement effect && effect.Enable == Enable && effect._texture == _texture
                   && effect._parameters.Factor == _parameters.Factor
                   && effect._parameters.SmoothStep == _parameters.SmoothStep
                   && effect._uAddressMode == _uAddressMode && effect._vAddressMode == _vAddressMode;
        }

        /// <summary>
        /// A linear sampler with the two address modes, from the render support's cache.
        /// </summary>
        private SamplerState SamplerState
        {
            get
            {
                if (_samplerState == null)
                {
                    var description = new SamplerDescription
                    {
                        MinFilter = SamplerDescription.LinearClamp.MinFilter,
                        MagFilter = SamplerDescription.LinearClamp.MagFilter,
                        AddressModeU = _uAddressMode,
                        AddressModeV = _vAddressMode
                    };
                    _samplerState = RenderSupport.SamplerStatesManager.GetResource(in description);
                }
                return _samplerState;
            }
        }
    }
}
