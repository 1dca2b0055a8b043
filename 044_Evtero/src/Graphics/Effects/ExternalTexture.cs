/*
 * Works like the default effect, but always adds define bit 40 to the texture's defines before
 * fetching program type 1. It binds and uploads nothing, so End is empty.
 */
namespace Evtero.Graphics.Effects
{
    public class ExternalTexture : Effect, IExternalTexture
    {
        public static readonly uint InterfaceMask = EffectRegistrator.DefaultEffectRegistrator.ExternalTextureInterface;
        public static readonly int IntType = EffectRegistrator.DefaultEffectRegistrator.ExternalTextureIntType;

        public ExternalTexture(RenderSupport renderSupport) : base(renderSupport, IntType, InterfaceMask)
        {
        }

        public override AbstractProgram Begin(IDeviceContext context, ulong defines)
        {
            var texture = context.Textures[0];
            // An empty slot 0 contributes 2 in place of the texture's defines.
            defines |= (texture?.ProgramDefines ?? 2ul)
                      | (1ul << 40);
            return GetProgram((1 << 0), defines);
        }

        public override void End(IDeviceContext context)
        {
        }

        public override bool Equals(Effect other)
        {
            return other is ExternalTexture;
        }
    }
}
