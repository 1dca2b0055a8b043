/*
 * Android video texture bound to the external OES target with a fixed Rgba32 format, created as
 * soon as it is constructed. The sampler last applied is cached, so filter and wrap parameters are
 * reissued only when the sampler changes. The cache is also bypassed on emulators, where the
 * parameters are set on every call. Deleting the texture clears the id in the shared context so
 * the base class treats it as uninitialized.
 */
using Evtero.Graphics;
using Evtero.Internal.OpenGL;
using Evtero.Internal.OpenGL.States;
using OpenTK.Graphics.ES20;

namespace Evtero.Platform.Android.Graphics.OpenGL {
    internal class AndroidVideoTexture : OpenGlVideoTexture {
        private OpenGlSamplerState _samplerState;

        public override TextureTarget TextureTarget => (TextureTarget)All.TextureExternalOes;

        public override GetPName TextureBinding => (GetPName)All.TextureBindingExternalOes;

        public AndroidVideoTexture(
            IGraphicsDevice device,
            int width,
            int height
        ) : base(device, SurfaceFormat.Rgba32, width, height) =>
            Init();

        public override void ApplyTexParam(
            int lastUnitUsed,
            OpenGlSamplerState samplerState
        ) {
            _context.LastUnitUsed = lastUnitUsed;

            // On an emulator the parameters are reapplied on every call, whatever sampler is
            // cached.
            if (_samplerState != samplerState || GraphicsDevice.Info.Emulator) {
                _samplerState = samplerState;

                // Wrap is forced to ClampToEdge on both axes, whatever the sampler's own wrap
                // modes are.
                OpenGlTextureHelper.TextureParameters(
                    (TextureTarget)All.TextureExternalOes,
                    _samplerState.MinFilter,
                    _samplerState.MagFilter,
                    TextureWrapMode.ClampToEdge,
                    TextureWrapMode.ClampToEdge,
                    1
                );
            }
        }

        protected sealed override void OnInit() {
            _context.LastUnitUsed = 0;
            // Clearing the cache makes the first ApplyTexParam after a re-create apply its sampler
            // to the new texture.
            _samplerState = default!;
            GL.GenTextures(1, out _context.TextureId);
        }

        protected override void SetDebugLabelInternal(string label) =>
            OpenGlTextureHelper.SetDebugLabel(GraphicsDevice, _context.TextureId, label);

        protected override void OnDeInit() {
            OpenGlTextureHelper.DeleteTexture(
                TextureBinding,
                TextureTarget,
                _context.TextureId,
                _context.LastUnitUsed
            );

            // Setting the id back to zero makes IsInitialized false, so a later Init can generate
            // a new texture.
            _context.TextureId = 0;
        }
    }
}
