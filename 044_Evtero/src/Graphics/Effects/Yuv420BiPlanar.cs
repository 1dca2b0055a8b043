/*
 * Adds define bit 39 and binds UvTexture to slot 1, next to the slot 0 texture, before fetching
 * program type 1. End clears slot 1.
 */
namespace Evtero.Graphics.Effects
{
    public class Yuv420BiPlanar : Effect, IYuv420BiPlanar
    {
        /// <summary>
        /// Texture slot that Begin fills with UvTexture and End clears.
        /// </summary>
        private const int ChromaSampler = 1;

        public static readonly uint InterfaceMask = EffectRegistrator.DefaultEffectRegistrator.Yuv420BiPlanarInterface;
        public static readonly int IntType = EffectRegistrator.DefaultEffectRegistrator.Yuv420BiPlanarIntType;

        public Yuv420BiPlanar(RenderSupport renderSupport) : base(renderSupport, IntType, InterfaceMask)
        {
        }

        public Texture2D UvTexture { get; set; }

        public override AbstractProgram Begin(IDeviceContext context, ulong defines)
        {
            var textures = context.Textures;
            var texture = textures[0];
            defines |= (texture?.ProgramDefines ?? 2ul) |
                       (1ul << 39);
            // Assigned even when UvTexture is null, which leaves slot 1 empty.
            textures[ChromaSampler] = UvTexture;
            return GetProgram((1 << 0), defines);
        }

        public override void End(IDeviceContext context)
        {
            context.Textures[ChromaSampler] = null;
        }

        public override bool Equals(Effect other)
        {
            Yuv420BiPlanar effect = other as Yuv420BiPlanar;
            // UvTexture is compared by reference.
            return effect != null && effect.UvTexture == UvTexture;
        }
    }
}
