/*
 * Binds the u, v and a textures to slots 1, 2 and 3, next to the slot 0 texture. Begin always sets
 * bit 24, and bit 25 when an a texture is present. It then fetches program type 1 and uploads a
 * block carrying the scale. End clears the three slots.
 */
namespace Evtero.Graphics.Effects
{
    public class YuvConversion : Effect, IYuvConversion
    {
        public static readonly uint InterfaceMask = EffectRegistrator.DefaultEffectRegistrator.YuvInterface;
        public static readonly int IntType = EffectRegistrator.DefaultEffectRegistrator.YuvIntType;

        private Texture2D _u;
        private Texture2D _v;
        private Texture2D _a;

        private DefaultProgramParams _parameters;

        public YuvConversion(RenderSupport renderSupport) : base(renderSupport, IntType, InterfaceMask)
        {
        }

        /// <summary>
        /// All three textures and the scale are replaced together. A null a drops bit 25 and
        /// empties slot 3 at the next Begin.
        /// </summary>
        public void SetYuvParameters(Texture2D u, Texture2D v, Texture2D a, ref Vector2D scale)
        {
            _u = u;
            _v = v;
            _a = a;
            _parameters.YuvUvScale = scale;
        }

        public override AbstractProgram Begin(IDeviceContext context, ulong defs)
        {
            var textures = context.Textures;
            var texture = textures[0];
            defs |= (texture?.ProgramDefines ?? 2ul) | (1ul << 24);
            if (_a != null) defs |= 1ul << 25;
            textures[3] = _a;
            textures[1] = _u;
            textures[2] = _v;
            AbstractProgram program = GetProgram((1 << 0), defs);
            context.SetData(program, ref _parameters);
            return program;
        }

        public override void End(IDeviceContext context)
        {
            var textures = context.Textures;
            textures[1] = null;
            textures[2] = null;
            textures[3] = null;
        }

        public override bool Equals(Effect other)
        {
            YuvConversion effect = other as YuvConversion;
            // Compares the three texture references; the scale held in the block is not part of
            // the comparison.
            return effect != null && _u == effect._u && _v == effect._v && _a == effect._a;
        }
    }
}
