/*
 * Skips program lookup by type. Begin takes the low seven define bits and uses them to index
 * RenderSupport.DefaultPrograms, and End does nothing.
 */
namespace Evtero.Graphics.Effects
{
    public class NullEffect : Effect, INull
    {
        public static readonly uint InterfaceMask = EffectRegistrator.DefaultEffectRegistrator.NullInterface;
        public static readonly int IntType = EffectRegistrator.DefaultEffectRegistrator.NullIntType;

        public NullEffect(RenderSupport renderSupport) : base(renderSupport, IntType, InterfaceMask)
        {
        }

        public override AbstractProgram Begin(IDeviceContext context, ulong defs)
        {
            var texture = context.Textures[0];
            defs |= texture?.ProgramDefines ?? 2ul;
            // Keeps the index within 0 to 127. With no texture and incoming defs 1, 1 | 2 = 3
            // selects DefaultPrograms[3]; higher bits such as 40 are dropped.
            defs &= 0x7F;
            return RenderSupport.DefaultPrograms[defs];
        }

        public override void End(IDeviceContext context)
        {
            // Do nothing
        }

        public override bool Equals(Effect other)
        {
            return other is NullEffect;
        }
    }
}
