/*
 * Wraps a 2D color texture, an optional depth or depth-stencil texture and a lazily created
 * framebuffer, so the texture can be drawn into. Init creates the GL objects on construction and
 * when the context becomes ready. DeInit destroys them on context loss and on disposal. Both run
 * only while the object is not disposed and the device status is Normal. The framebuffer is made
 * on first access to View and dropped together with the textures, so after the context returns it
 * is rebuilt against the new texture ids.
 */
using Evtero.Graphics;
using OpenTK.Graphics.ES20;
using PixelFormat = OpenTK.Graphics.ES20.PixelFormat;
using Evtero.Internal.OpenGL.States;

namespace Evtero.Internal.OpenGL
{
    public class OpenGlRenderTarget2D : RenderTarget2D, IOpenGlTexture
    {
        internal readonly PixelFormat PixelFormat;
        internal readonly PixelType PixelType;
        private OpenGlSamplerState _samplerState;
        internal OpenglTextureContext _context;
        /// <summary>
        /// Stays zero when DepthStencilFormat is None, and is reset to zero by DeInit.
        /// </summary>
        internal int _depthTextureId;

        private OpenGlRenderTargetView _renderTargetView;

        public OpenGlRenderTarget2D(
            OpenGlGraphicsDevice device,
            SurfaceFormat format,
            SurfaceFormat depthStencilFormat,
            LevelDescription[] descriptions,
            bool premultipliedAlpha)
            : base(device, format, depthStencilFormat, descriptions, premultipliedAlpha)
        {
            PixelFormat = OpenGlHelper.Format2Gl(Format);
            PixelType = OpenGlHelper.PixelType2Gl(Format);

            Init();
        }

        #region Implementation

        private void Init()
        {
            // Checking TextureId == 0 stops a second call from creating another texture over the
            // existing one. Resetting the unit and clearing the cached sampler means the next
            // ApplyTexParam with a non-null sampler pushes its parameters to the new texture.
            if (!IsDisposed && GraphicsDevice.Status == GraphicsDeviceStatus.Normal && _context.TextureId == 0)
            {
                _context.LastUnitUsed = 0;
                _samplerState = null;
                // No pixel data is passed, so every level is allocated without contents.
                _context.TextureId = OpenGlTextureHelper.CreateTexture(
                    TextureTarget.Texture2D,
                    TextureTarget.Texture2D,
                    PixelFormat,
                    PixelType,
                    LevelDescriptions,
                    1,
                    null,
                    ((OpenGlGraphicsDevice)GraphicsDevice).DeviceSpecific);
                // The depth texture uses the single-level overload, sized to the target's width
                // and height.
                if (DepthStencilFormat != SurfaceFormat.None)
                    _depthTextureId = OpenGlTextureHelper.CreateTexture(
                        TextureTarget.Texture2D,
                        TextureTarget.Texture2D,
                        OpenGlHelper.Format2Gl(DepthStencilFormat),
                        OpenGlHelper.PixelType2Gl(DepthStencilFormat),
                        Width,
                        Height);
                // The tracked size is computed from the color format and all levels. DeInit
                // untracks the same expression, so the two must stay equal.
                Track(SurfaceSize(Format, Width, Height, LevelDescriptions.Length));
            }
        }

        private void DeInit()
        {
            if (!IsDisposed && GraphicsDevice.Status == GraphicsDeviceStatus.Normal)
            {
                // The framebuffer is deleted and forgotten first, so the View getter creates a
                // fresh one once the textures exist again.
                if (_renderTargetView != null)
                {
                    OpenGlTextureHelper.DeleteRenderTarget(_renderTargetView.FrameBufferId);
                    _renderTargetView = null;
                }
                OpenGlTextureHelper.DeleteTexture(
                    TextureBinding,
                    TextureTarget.Texture2D,
                    _context.TextureId,
                    _context.LastUnitUsed);
                GL.DeleteTexture(_depthTextureId);
                _depthTextureId = 0;
                _context.TextureId = 0;
                UnTrack(SurfaceSize(Format, Width, Height, LevelDescriptions.Length));
            }
        }

        #endregion

        internal OpenGlRenderTargetView RenderTargetView
        {
            get
            {
                // Built on first use from the current texture ids and cached until DeInit clears
                // it.
                if (_renderTargetView == null)
                    _renderTargetView = new OpenGlRenderTargetView(
                        OpenGlTextureHelper.CreateRenderTarget(
                            _context.TextureId,
                            _depthTextureId,
                            DepthStencilFormat),
                        Width,
                        Height);
                return _renderTargetView;
            }
        }

        /// <summary>
        /// Always records the unit, because DeleteTexture later needs it to unbind the texture
        /// before deleting it. The parameters act on whatever texture is bound to Texture2D, so the
        /// caller must have bound this one on the active unit. Passing the same sampler object
        /// again skips the GL calls, except on an emulator, where they are issued every time.
        /// </summary>
        public void ApplyTexParam(int lastUnitUsed, OpenGlSamplerState samplerState)
        {
            _context.LastUnitUsed = lastUnitUsed;

            if (ReferenceEquals(_samplerState, samplerState) && !GraphicsDevice.Info.Emulator)
                return;

            _samplerState = samplerState;

            OpenGlTextureHelper.TextureParameters(
                TextureTarget.Texture2D,
                _samplerState.MinFilter,
                _samplerState.MagFilter,
                _samplerState.AddressModeU,
                _samplerState.AddressModeV,
                LevelDescriptions.Length);
        }

        #region IOpenGlTexture impl

        public TextureTarget TextureTarget => TextureTarget.Texture2D;

        public GetPName TextureBinding => GetPName.TextureBinding2D;

        public OpenglTextureContext Context => _context;

        #endregion

        #region Overrides

        public override RenderTarget2DView View => RenderTargetView;

        protected override void OnContextReady() => Init();

        protected override void OnContextLost() => DeInit();

        /// <summary>
        /// Only the explicit disposal path, with disposing true, touches GL objects.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
                DeInit();

            base.Dispose(disposing);
        }

        protected override void SetDebugLabelInternal(string label) =>
            OpenGlTextureHelper.SetDebugLabel(GraphicsDevice, _context.TextureId, label);

        #endregion
    }
}
