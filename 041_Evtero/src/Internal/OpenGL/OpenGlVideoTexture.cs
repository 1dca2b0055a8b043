/*
 * Base class for OpenGL textures that receive video frames, with concrete subclasses supplying the
 * texture target and the create and delete steps. The texture counts as initialized while the
 * context holds a positive texture id. Init and DeInit only act when the object is not disposed
 * and the device status is Normal. Each successful create tracks the surface size, and each delete
 * untracks it, so the two stay balanced. Context loss and disposal release the texture, and
 * context readiness creates it again.
 */
using OpenTK.Graphics.ES20;
using Evtero.Graphics;
using Evtero.Internal.OpenGL.States;

namespace Evtero.Internal.OpenGL {
    internal abstract class OpenGlVideoTexture : VideoTexture, IOpenGlTexture {
        internal OpenglTextureContext _context;

        /// <summary>
        /// A zero id means no GL texture exists, which is the state OnDeInit leaves behind.
        /// </summary>
        protected bool IsInitialized => _context.TextureId > 0;

        public abstract TextureTarget TextureTarget { get; }

        public abstract GetPName TextureBinding { get; }

        public OpenglTextureContext Context => _context;

        public abstract void ApplyTexParam(
            int lastUnitUsed,
            OpenGlSamplerState samplerState
        );

        protected abstract void OnInit();

        protected abstract void OnDeInit();

        protected OpenGlVideoTexture(
            IGraphicsDevice device,
            SurfaceFormat format,
            int width,
            int height
        ) : base(device, format, width, height) { }

        protected void Init() {
            if (IsInitializationStateChangeAllowed() && !IsInitialized) {
                OnInit();

                // OnInit may fail to produce an id, so the surface size is tracked only once an id
                // exists.
                if (IsInitialized) {
                    Track(SurfaceSize(Format, Width, Height, LevelDescriptions.Length));
                }
            }
        }

        protected void DeInit() {
            if (IsInitializationStateChangeAllowed() && IsInitialized) {
                OnDeInit();
                // Uses the same size formula as Init, so the amount untracked equals the amount
                // tracked before.
                UnTrack(SurfaceSize(Format, Width, Height, LevelDescriptions.Length));
            }
        }

        protected bool IsInitializationStateChangeAllowed() =>
            !IsDisposed && GraphicsDevice.Status == GraphicsDeviceStatus.Normal;

        protected override void OnContextReady() => Init();
        protected override void OnContextLost() => DeInit();

        /// <summary>
        /// DeInit runs only on explicit disposal, because a finalizer thread cannot make GL calls.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing) {
                DeInit();
            }

            base.Dispose(disposing);
        }
    }
}
