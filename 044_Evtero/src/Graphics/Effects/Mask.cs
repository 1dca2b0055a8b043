/*
 * Applies a mask texture over the main draw. SetMaskParameters stores the mask texture and
 * converts its placement into a MaskParameters block. Begin turns the flags and texture into
 * define bits, binds the mask to texture and sampler slot 4, and uploads the block; End clears
 * texture slot 4. The static helpers are internal and take all their inputs as arguments.
 */
using Evtero.Graphics.States;
using Evtero.Utils;

namespace Evtero.Graphics.Effects
{
    public class Mask : Effect, IMask
    {
        public static readonly uint InterfaceMask = EffectRegistrator.DefaultEffectRegistrator.MaskInterface;
        public static readonly int IntType = EffectRegistrator.DefaultEffectRegistrator.MaskIntType;

        private Texture2D _texture;
        private DefaultProgramParams _parameters;

        public Mask(RenderSupport renderSupport) : base(renderSupport, IntType, InterfaceMask)
        {
            // The mask matrix is identity until a mask is placed, and masking is on by default.
            _parameters.Mask.MaskMatrix = Matrix2D.Identity;
            MaskFlags = MaskFlags.Enable;
        }

        public MaskFlags MaskFlags { get; set; }

        public void SetMaskParameters(Texture2D texture, ref Vector2D sourcePosition, ref TransformOrigin2D transform)
        {
            _texture = texture;
            // With a null texture the previous block is kept, but MaskDefines then sets no mask
            // bits.
            if (texture != null)
                SetParameters(texture, ref sourcePosition, ref transform, out _parameters.Mask);
        }

        internal static void SetParameters(Texture2D texture, ref Vector2D sourcePosition,
            ref TransformOrigin2D transform, out MaskParameters parameters)
        {
            parameters.MaskTexCoordScale.X = texture.InverseWidth;
            parameters.MaskTexCoordScale.Y = texture.InverseHeight;
            // The source position becomes texture coordinates: X = 64 on a 256-wide texture gives
            // 64 * (1/256) = 0.25.
            parameters.MaskTexCoord.X = sourcePosition.X*texture.InverseWidth;
            parameters.MaskTexCoord.Y = sourcePosition.Y*texture.InverseHeight;
            parameters.MaskPosition = transform.Position;
            parameters.MaskOrigin = transform.Origin;
            // The block holds the inverse of the mask transform, not the transform itself.
            Matrix2D.Invert(ref transform.Transform, out parameters.MaskMatrix);
        }

        public override AbstractProgram Begin(IDeviceContext context, ulong defs)
        {
            var textures = context.Textures;
            var texture = textures[0];
            defs |= texture?.ProgramDefines ?? 2ul;
            defs |= MaskDefines(MaskFlags, _texture);

            // Slot 4 is bound even when _texture is null, which leaves the slot empty.
            textures[4] = _texture;
            context.SamplerStates[4] = SamplerState(MaskFlags, RenderSupport);

            AbstractProgram program = GetProgram((1 << 0), defs);
            context.SetData(program, ref _parameters);
            return program;
        }

        internal static SamplerState SamplerState(MaskFlags maskFlags, RenderSupport renderSupport)
        {
            return (maskFlags & MaskFlags.Nearest) == 0
                ? renderSupport.SamplerStatesManager.LinearClamp
                : renderSupport.SamplerStatesManager.NearestClamp;
        }

        internal static ulong MaskDefines(MaskFlags flags, Texture2D texture)
        {
            ulong defs = 0;
            // Mask bits need both the Enable flag and a texture; bit 41 is added when the
            // texture's defines include 64.
            if ((flags & MaskFlags.Enable) != 0 && texture != null)
            {
                defs |= 1ul << 23;
                defs |= (texture.ProgramDefines & 64ul) != 0 ? 1ul << 41 : 0ul;
            }
            return defs;
        }

        public override void End(IDeviceContext context)
        {
            context.Textures[4] = null;
        }

        public override unsafe bool Equals(Effect other)
        {
            Mask mask = other as Mask;
            if (mask != null)
            {
                // Both structs are pinned and compared byte for byte over sizeof(MaskParameters),
                // together with the texture reference and the flags.
                fixed (MaskParameters* o = &mask._parameters.Mask)
                fixed (MaskParameters* t = &_parameters.Mask)
                    return mask._texture == _texture && mask.MaskFlags == MaskFlags &&
                           UnsafeExtension.Compare((byte*) o, (byte*) t, sizeof(MaskParameters));
            }
            return false;
        }
    }
}
