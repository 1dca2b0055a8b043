/*
 * Selects program type 1 with vertex-color define bits. It uploads no parameters, and End has
 * nothing to undo.
 */
using Evtero.Graphics;

namespace Evtero.Graphics.Effects
{
    public class VertexColor : Effect, IVertexColor
    {
        public static readonly uint InterfaceMask = EffectRegistrator.DefaultEffectRegistrator.VertexColorInterface;
        public static readonly int IntType = EffectRegistrator.DefaultEffectRegistrator.VertexColorIntType;

        public VertexColor(RenderSupport renderSupport) : base(renderSupport, IntType, InterfaceMask)
        {
            TextureFunction = TextureFunction.Modulate;
        }

        public TextureFunction TextureFunction { get; set; }

        public override AbstractProgram Begin(IDeviceContext context, ulong defs)
        {
            // The value 2 is always set here, so it is present whether or not slot 0 holds a
            // texture.
            defs |= 2ul;
            // Modulate sets bit 13 and Add sets bit 14; any other function sets neither. Modulate
            // is the default.
            switch (TextureFunction)
            {
                case TextureFunction.Add:
                    defs |= 1ul << 14;
                    break;
                case TextureFunction.Modulate:
                    defs |= 1ul << 13;
                    break;
            }
            var texture = context.Textures[0];
            return GetProgram((1 << 0),
                (texture?.ProgramDefines ?? 2ul) | defs);
        }

        public override void End(IDeviceContext context)
        {
            // Do nothing
        }

        public override bool Equals(Effect other)
        {
            VertexColor effect = other as VertexColor;
            // Only the function is compared; the slot 0 texture is read when Begin runs.
            return effect != null && TextureFunction == effect.TextureFunction;
        }
    }
}
