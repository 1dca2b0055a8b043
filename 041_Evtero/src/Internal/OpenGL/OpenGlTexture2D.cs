/*
 * Wraps a 2D GL texture built from a mipmap array, creating it on construction and recreating it
 * when the context becomes ready. It is deleted on context loss or disposal. Pixel data is
 * uploaded only from the constructor. Recreation passes null, so the levels come back allocated
 * but without their pixels. ApplyTexParam records the unit the texture was last used on, which
 * DeInit needs for unbinding, and caches the sampler state.
 */
using Evtero.Graphics;
using OpenTK.Graphics.ES20;
using System;
using Evtero.Internal.OpenGL.States;
using PixelFormat = OpenTK.Graphics.ES20.PixelFormat;

namespace Evtero.Internal.OpenGL
{
    public class OpenGlTexture2D : Texture2D, IOpenGlTexture
    {
        internal readonly PixelFormat PixelFormat;
        internal readonly PixelType PixelType;
        private OpenGlSamplerState _samplerState;
        internal OpenglTextureContext _context;

        public OpenGlTexture2D(
            OpenGlGraphicsDevice device,
            SurfaceFormat format,
            MipmapArray mipmapArray,
            bool premultipliedAlpha)
            : base(device, format, mipmapArray.Descriptions, premultipliedAlpha)
        {
            PixelFormat = OpenGlHelper.Format2Gl(Format);
            PixelType = OpenGlHelper.PixelType2Gl(Format);

            Init(mipmapArray.Data);
        }

        #region Implementation

        private void Init(IntPtr[,] data)
        {
            // Does nothing when the texture is disposed, the device is not Normal, or a texture
            // already exists.
            if (!IsDisposed && GraphicsDevice.Status == GraphicsDeviceStatus.Normal && _context.TextureId == 0)
            {
                _context.LastUnitUsed = 0;
                _samplerState = null;
                _context.TextureId = OpenGlTextureHelper.CreateTexture(
                    TextureTarget.Texture2D,
                    TextureTarget.Texture2D,
                    PixelFormat,
                    PixelType,
                    LevelDescriptions,
                    1,
                    data,
                    ((OpenGlGraphicsDevice)GraphicsDevice).DeviceSpecific);
                // Tracks the bytes for all levels. DeInit untracks the same expression.
                Track(SurfaceSize(Format, Width, Height, LevelDescriptions.Length));
            }
        }

        private void DeInit()
        {
            // Requiring TextureId > 0 keeps a texture that was never created from being deleted or
            // untracked.
            if (!IsDisposed && GraphicsDevice.Status == GraphicsDeviceStatus.Normal && _context.TextureId > 0)
            {
                OpenGlTextureHelper.DeleteTexture(
                    TextureBinding,
                    TextureTarget.Texture2D,
                    _context.TextureId,
                    _context.LastUnitUsed);
                _context.TextureId = 0;
                UnTrack(SurfaceSize(Format, Width, Height, LevelDescriptions.Length));
            }
        }

        #endregion

        #region Overrides

        protected override void OnContextReady() => Init(null);

        protected override void OnContextLost() => DeInit();

        /// <summary>
        /// The parameters go to whatever texture is bound to Texture2D, so the caller binds this
        /// texture first. Passing the same sampler object again returns early, except on an
        /// emulator.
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

        /// <summary>
        /// Only the explicit dispose path calls into GL.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
                DeInit();

            base.Dispose(disposing);
        }

        #endregion

        #region IOpenGlTexture impl

        public TextureTarget TextureTarget => TextureTarget.Texture2D;

        public GetPName TextureBinding => GetPName.TextureBinding2D;

        public OpenglTextureContext Context => _context;

        #endregion

        protected override void SetDebugLabelInternal(string label) =>
            OpenGlTextureHelper.SetDebugLabel(GraphicsDevice, _context.TextureId, label);
    }
}
