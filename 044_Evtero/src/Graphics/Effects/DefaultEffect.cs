/*
 * Selects a plain shader program that needs no parameters. Begin merges the caller's defines with
 * those of the texture in slot 0 and asks for program type 1, and End has nothing to undo.
 */
namespace Evtero.Graphics.Effects
{
    public class DefaultEffect : Effect, INull
    {
        public static readonly uint InterfaceMask = EffectRegistrator.DefaultEffectRegistrator.NullInterface;
        public static readonly int IntType = EffectRegistrator.DefaultEffectRegistrator.NullIntType;

        public DefaultEffect(RenderSupport renderSupport) : base(renderSupport, IntType, InterfaceMask)
        {
        }

        public override AbstractProgram Begin(IDeviceContext context, ulong defs)
        {
            var texture = context.Textures[0];
            return GetProgram((1 << 0), ((ulong)(texture?.ProgramDefines ?? 2ul)) | defs);
        }

        public override void End(IDeviceContext context)
        {
            // Do nothing
        }

        public override bool Equals(Effect other)
        {
            // The effect holds no state, so any two instances are equal.
            return other is DefaultEffect;
        }
    }
}
