/*
 * Cube map counterpart of the 2D texture wrapper, with the same creation, deletion, context-loss
 * and sampler-caching flow. The difference is that every mip level is uploaded once per face. The
 * face count comes from the second dimension of the mipmap array's data, and the tracked memory is
 * multiplied by it. Pixel data is uploaded only on construction, so recreation after the context
 * becomes ready allocates the faces without contents.
 */
using Evtero.Graphics;
using OpenTK.Graphics.ES20;
using System;
using Evtero.Internal.OpenGL.States;
using PixelFormat = OpenTK.Graphics.ES20.PixelFormat;

namespace Evtero.Internal.OpenGL
{
    internal class OpenGlTextureCube : TextureCube, IOpenGlTexture
    {
        internal readonly PixelFormat PixelFormat;
        internal readonly PixelType PixelType;
        private OpenGlSamplerState _samplerState;
        internal OpenglTextureContext _context;

        /// <summary>
        /// The data is indexed by level and then face, so GetLength(1) gives the face count that is
        /// passed to the base class.
        /// </summary>
        public OpenGlTextureCube(
            OpenGlGraphicsDevice device,
            SurfaceFormat format,
            MipmapArray mipmapArray,
            bool premultipliedAlpha)
            : base(device, format, mipmapArray.Descriptions, mipmapArray.Data.GetLength(1), premultipliedAlpha)
        {
            PixelFormat = OpenGlHelper.Format2Gl(Format);
            PixelType = OpenGlHelper.PixelType2Gl(Format);

            Init(mipmapArray.Data);
        }

        #region Implementation

        private void Init(IntPtr[,] data)
        {
            if (!IsDisposed && GraphicsDevice.Status == GraphicsDeviceStatus.Normal && _context.TextureId == 0)
            {
                _context.LastUnitUsed = 0;
                _samplerState = null;
                // Binds to TextureCubeMap but uploads starting from TextureCubeMapPositiveX. The
                // helper adds the face index to that target, relying on GL numbering the six face
                // targets consecutively.
                _context.TextureId = OpenGlTextureHelper.CreateTexture(
                    TextureTarget.TextureCubeMap,
                    TextureTarget.TextureCubeMapPositiveX,
                    PixelFormat,
                    PixelType,
                    LevelDescriptions,
                    FacesCount,
                    data,
                    ((OpenGlGraphicsDevice)GraphicsDevice).DeviceSpecific);
                // Example: with 6 faces, the tracked size is six times one face's full mip chain.
                // DeInit must untrack the same product.
                Track(SurfaceSize(Format, Width, Height, LevelDescriptions.Length) * FacesCount);
            }
        }

        private void DeInit()
        {
            if (!IsDisposed && GraphicsDevice.Status == GraphicsDeviceStatus.Normal && _context.TextureId > 0)
            {
                OpenGlTextureHelper.DeleteTexture(
                    TextureBinding,
                    TextureTarget.TextureCubeMap,
                    _context.TextureId,
                    _context.LastUnitUsed);
                _context.TextureId = 0;
                UnTrack(SurfaceSize(Format, Width, Height, LevelDescriptions.Length) * FacesCount);
            }
        }

        #endregion

        #region Overrides

        protected override void OnContextReady() => Init(null);

        protected override void OnContextLost() => DeInit();

        /// <summary>
        /// The parameters are set on the TextureCubeMap target, so this cube must be bound there on
        /// the active unit.
        /// </summary>
        public void ApplyTexParam(int lastUnitUsed, OpenGlSamplerState samplerState)
        {
            _context.LastUnitUsed = lastUnitUsed;

            if (ReferenceEquals(_samplerState, samplerState) && !GraphicsDevice.Info.Emulator)
                return;

            _samplerState = samplerState;

            OpenGlTextureHelper.TextureParameters(
                TextureTarget.TextureCubeMap,
                _samplerState.MinFilter,
                _samplerState.MagFilter,
                _samplerState.AddressModeU,
                _samplerState.AddressModeV,
                LevelDescriptions.Length);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                DeInit();

            base.Dispose(disposing);
        }

        #endregion

        #region IOpenGlTexture impl

        public TextureTarget TextureTarget => TextureTarget.TextureCubeMap;

        public GetPName TextureBinding => GetPName.TextureBindingCubeMap;

        public OpenglTextureContext Context => _context;

        #endregion

        protected override void SetDebugLabelInternal(string label) =>
            OpenGlTextureHelper.SetDebugLabel(GraphicsDevice, _context.TextureId, label);
    }
}
