/*
 * Combines up to four mask textures in one draw. Each SetMaskUnitParameters call stores a texture
 * and, when the texture is not null, fills that unit's block. Begin turns the mode, flags and
 * textures into define bits, binds units 1 to 4 to texture and sampler slots 4 to 7, and uploads
 * the block. End clears the four texture slots but leaves the sampler states in place.
 */
using Evtero.Utils;

namespace Evtero.Graphics.Effects
{
    public class MultiMask : Effect, IMultiMask
    {
        public static readonly uint InterfaceMask = EffectRegistrator.DefaultEffectRegistrator.MultiMaskInterface;
        public static readonly int IntType = EffectRegistrator.DefaultEffectRegistrator.MultiMaskIntType;

        private Texture2D _texture1;
        private Texture2D _texture2;
        private Texture2D _texture3;
        private Texture2D _texture4;

        private DefaultProgramParams _parameters;

        public MultiMask(RenderSupport renderSupport) : base(renderSupport, IntType, InterfaceMask)
        {
            // All four units start enabled, but a unit still needs a texture to take effect.
            MaskFlags = MultiMaskFlags.EnableAll;
        }

        public MaskMode Mode { get; set; }

        public MultiMaskFlags MaskFlags { get; set; }

        public void SetMaskUnitParameters1(Texture2D texture, ref TransformOrigin2D transform)
        {
            _texture1 = texture;
            // A null texture leaves that unit's earlier block in place, and Begin sets no unit bit
            // for it.
            if (texture != null)
                SetParameters(texture, ref transform, out _parameters.MaskUnit1);
        }

        public void SetMaskUnitParameters2(Texture2D texture, ref TransformOrigin2D transform)
        {
            _texture2 = texture;
            if (texture != null)
                SetParameters(texture, ref transform, out _parameters.MaskUnit2);
        }

        public void SetMaskUnitParameters3(Texture2D texture, ref TransformOrigin2D transform)
        {
            _texture3 = texture;
            if (texture != null)
                SetParameters(texture, ref transform, out _parameters.MaskUnit3);
        }

        public void SetMaskUnitParameters4(Texture2D texture, ref TransformOrigin2D transform)
        {
            _texture4 = texture;
            if (texture != null)
                SetParameters(texture, ref transform, out _parameters.MaskUnit4);
        }

        internal static void SetParameters(Texture2D texture1, ref TransformOrigin2D transform,
            out MaskUnitParameters parameters)
        {
            parameters.Position = transform.Position;
            parameters.Origin = transform.Origin;
            // The block holds the inverse texture size and the inverted transform, not the
            // transform itself.
            parameters.TextureInverseDimension.X = texture1.InverseWidth;
            parameters.TextureInverseDimension.Y = texture1.InverseHeight;
            Matrix2D.Invert(ref transform.Transform, out parameters.Transform);
        }

        public override AbstractProgram Begin(IDeviceContext context, ulong defs)
        {
            var textures = context.Textures;
            var texture = textures[0];
            defs |= (ulong) (texture?.ProgramDefines ?? 2ul);
            defs |= MultiMaskDefines(Mode, MaskFlags, _texture1, _texture2, _texture3, _texture4);

            // Units 1 to 4 go to consecutive slots 4 to 7, null ones included, so an unused unit
            // empties its slot.
            int i = 4;
            textures[i++] = _texture1;
            textures[i++] = _texture2;
            textures[i++] = _texture3;
            textures[i] = _texture4;

            var states = context.SamplerStates;
            i = 4;
            // Each unit samples with linear filtering unless its own Nearest flag is set in
            // MaskFlags.
            states[i++] = SamplerState(MaskFlags, MultiMaskFlags.NearestMask1, RenderSupport);
            states[i++] = SamplerState(MaskFlags, MultiMaskFlags.NearestMask2, RenderSupport);
            states[i++] = SamplerState(MaskFlags, MultiMaskFlags.NearestMask3, RenderSupport);
            states[i] = SamplerState(MaskFlags, MultiMaskFlags.NearestMask4, RenderSupport);

            AbstractProgram program = GetProgram((1 << 0), defs);
            context.SetData(program, ref _parameters);
            return program;
        }

        internal static Evtero.Graphics.States.SamplerState SamplerState(MultiMaskFlags flags,
            MultiMaskFlags maskBits, RenderSupport renderSupport)
        {
            return (flags & maskBits) == 0
                ? renderSupport.SamplerStatesManager.LinearClamp
                : renderSupport.SamplerStatesManager.NearestClamp;
        }

        public static ulong MultiMaskDefines(MaskMode mode, MultiMaskFlags flags, Texture2D texture1,
            Texture2D texture2, Texture2D texture3, Texture2D texture4)
        {
            ulong defs = 0;
            // Each unit adds one bit, 27 to 30, when it is enabled and has a texture. Only unit
            // 1's texture is checked for the 64 define that adds bit 41.
            if ((flags & MultiMaskFlags.EnableMask1) != 0 && texture1 != null)
            {
                defs |= 1ul << 27;
                defs |= (texture1.ProgramDefines & 64ul) != 0 ? 1ul << 41 : 0ul;
            }
            if ((flags & MultiMaskFlags.EnableMask2) != 0 && texture2 != null) defs |= 1ul << 28;
            if ((flags & MultiMaskFlags.EnableMask3) != 0 && texture3 != null) defs |= 1ul << 29;
            if ((flags & MultiMaskFlags.EnableMask4) != 0 && texture4 != null) defs |= 1ul << 30;
            // 0x78000000 covers exactly bits 27 to 30, so a mode bit is added only when at least
            // one unit is active. Example: unit 1 active with Multiply gives bits 27 and 32; with
            // no active unit the result is 0 whatever the mode.
            if ((defs & 0x78000000ul) != 0)
            {
                // Modes other than Add, Multiply and Xor add no mode bit.
                switch (mode)
                {
                    case MaskMode.Add:
                        defs |= 1ul << 31;
                        break;
                    case MaskMode.Multiply:
                        defs |= 1ul << 32;
                        break;
                    case MaskMode.Xor:
                        defs |= 1ul << 33;
                        break;
                }
            }
            return defs;
        }

        public override void End(IDeviceContext context)
        {
            var textures = context.Textures;
            int i = 4;
            textures[i++] = null;
            textures[i++] = null;
            textures[i++] = null;
            textures[i] = null;
        }

        public override bool Equals(Effect other)
        {
            // Reference equality: two separate instances never compare equal, even with identical
            // settings.
            return this == other;
        }
    }
}
