/*
 * Configures a signed-distance-field shader with face, outline and under-layer parts. The float
 * and color properties write into one SdfParameters block, while the enable flags and layer
 * textures are plain properties. Begin turns the flags and textures into define bits, binds the
 * textures to slots 5 to 7, fetches program type 10 and uploads the block. End does nothing, so
 * those slots stay bound after the effect ends.
 */
namespace Evtero.Graphics.Effects
{
    public class SignedDistanceField : Effect, ISdf
    {
        public static readonly uint InterfaceMask = EffectRegistrator.DefaultEffectRegistrator.SdfInterface;
        public static readonly int IntType = EffectRegistrator.DefaultEffectRegistrator.SdfIntType;

        private SdfParameters _parameters;

        public SignedDistanceField(RenderSupport renderSupport) : base(renderSupport, IntType, InterfaceMask)
        {
            // Only the face layer is on by default; the outline and under-layer flags start as
            // false.
            EnableFace = true;
        }

        public bool EnableFace { get; set; }

        /// <summary>
        /// FaceContrast and the other float and color properties live only in the block. None of
        /// them changes the defines, so they never select a different program.
        /// </summary>
        public float FaceContrast
        {
            get => _parameters.FaceContrast;
            set => _parameters.FaceContrast = value;
        }

        public float FaceDilate
        {
            get => _parameters.FaceDilate;
            set => _parameters.FaceDilate = value;
        }

        public float OutlineDilate
        {
            get => _parameters.OutlineDilate;
            set => _parameters.OutlineDilate = value;
        }

        public float FaceDissolve
        {
            get => _parameters.FaceDissolve;
            set => _parameters.FaceDissolve = value;
        }

        public bool EnableOutline { get; set; }

        public float OutlineContrast
        {
            get => _parameters.OutlineContrast;
            set => _parameters.OutlineContrast = value;
        }

        public float OutlineDissolve
        {
            get => _parameters.OutlineDissolve;
            set => _parameters.OutlineDissolve = value;
        }

        public bool EnableUnderLayer { get; set; }

        public float UnderLayerContrast
        {
            get => _parameters.UnderLayerContrast;
            set => _parameters.UnderLayerContrast = value;
        }

        public float UnderLayerDilate
        {
            get => _parameters.UnderLayerDilate;
            set => _parameters.UnderLayerDilate = value;
        }

        public float UnderLayerDissolve
        {
            get => _parameters.UnderLayerDissolve;
            set => _parameters.UnderLayerDissolve = value;
        }

        public Vector2D UnderLayerOffset
        {
            get => _parameters.UnderLayerOffset;
            set => _parameters.UnderLayerOffset = value;
        }

        public ColorF FaceColor
        {
            get => _parameters.FaceColor;
            set => _parameters.FaceColor = value;
        }

        public ColorF OutlineColor
        {
            get => _parameters.OutlineColor;
            set => _parameters.OutlineColor = value;
        }

        public ColorF UnderLayerColor
        {
            get => _parameters.UnderLayerColor;
            set => _parameters.UnderLayerColor = value;
        }

        /// <summary>
        /// The layer textures are stored outside the block and reach the shader only through slots
        /// 5 to 7 in Begin.
        /// </summary>
        public Texture2D FaceTexture { get; set; }

        public Texture2D OutlineTexture { get; set; }

        public Texture2D UnderLayerTexture { get; set; }

        public override AbstractProgram Begin(IDeviceContext context, ulong defs)
        {
            // Layer enable bits 13 to 15 select shader branches. The enable flags are part of
            // Equals.
            if (EnableFace)
                defs |= 1ul << 13;
            if (EnableOutline)
                defs |= 1ul << 14;
            if (EnableUnderLayer)
                defs |= 1ul << 15;

            var textures = context.Textures;
            // Each layer texture is assigned even when null, which empties its slot. A texture
            // that is present adds its bit: face 34, outline 35, under-layer 36.
            textures[5] = FaceTexture;
            if (FaceTexture != null)
                defs |= 1ul << 34;
            textures[6] = OutlineTexture;
            if (OutlineTexture != null)
                defs |= 1ul << 35;
            textures[7] = UnderLayerTexture;
            if (UnderLayerTexture != null)
                defs |= 1ul << 36;

            // An empty slot 0 contributes 2 to the defines.
            var texture = textures[0];
            AbstractProgram program = GetProgram(10,
                (texture?.ProgramDefines ?? 2ul) | defs);
            // The whole block is handed over on each Begin, so property changes apply at the next
            // Begin.
            context.SetData(program, ref _parameters);
            return program;
        }

        public override void End(IDeviceContext context)
        {
            // Do nothing
        }

        public override bool Equals(Effect other)
        {
            SignedDistanceField effect = other as SignedDistanceField;
            // The parameter block, the enable flags and the layer textures are all compared.
            return effect != null && _parameters.Equals(effect._parameters)
                && EnableFace == effect.EnableFace && EnableOutline == effect.EnableOutline
                && EnableUnderLayer == effect.EnableUnderLayer
                && FaceTexture == effect.FaceTexture && OutlineTexture == effect.OutlineTexture
                && UnderLayerTexture == effect.UnderLayerTexture;
        }
    }
}
