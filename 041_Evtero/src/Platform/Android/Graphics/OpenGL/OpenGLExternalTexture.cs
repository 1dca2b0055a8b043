/*
 * Wraps a GL texture on the external OES target so that a video surface can write into it and the
 * renderer can sample it as a Texture2D. Init creates the GL name only when the device status is
 * Normal and no name is held, and DeInit deletes it and resets the id to 0, so OnContextLost and
 * OnContextReady pair them to drop and recreate the name across GL context loss. ApplyTexParam
 * records the texture unit and re-sends filter and wrap parameters only when a different sampler
 * state object arrives.
 */
using Evtero.Graphics;
using Evtero.Internal.OpenGL;
using Evtero.Internal.OpenGL.States;

namespace Evtero.Platform.Android.Graphics.OpenGL {
	internal class OpenGLExternalTexture : Texture2D, IOpenGlTexture {	
		/// <summary>
		/// The external OES target and its binding query are cast from the general All enumeration
		/// into the typed GetPName and TextureTarget enums that the GL helper calls take.
		/// </summary>
		private const global::OpenTK.Graphics.ES20.GetPName TextureBindingInternal = (global::OpenTK.Graphics.ES20.GetPName)global::OpenTK.Graphics.ES20.All.TextureBindingExternalOes;
		private const global::OpenTK.Graphics.ES20.TextureTarget TextureTargetInternal = (global::OpenTK.Graphics.ES20.TextureTarget)global::OpenTK.Graphics.ES20.All.TextureExternalOes;

		/// <summary>
		/// Holds the GL texture id, where 0 means no name, and the last unit the texture was bound
		/// to; it is internal so AndroidVideoTextureManager can read TextureId to build its
		/// SurfaceTexture.
		/// </summary>
		internal OpenglTextureContext _context;
		private OpenGlSamplerState _samplerState;

		public OpenGLExternalTexture( IGraphicsDevice device, SurfaceFormat format, int width, int height ) :
			base( device, format, LevelDescription.Make(format, width, height, 1), false ) {
			Init();
		}

		public global::OpenTK.Graphics.ES20.TextureTarget TextureTarget => TextureTargetInternal;

		public global::OpenTK.Graphics.ES20.GetPName TextureBinding => TextureBindingInternal;

		public OpenglTextureContext Context => _context;

		public void ApplyTexParam(int lastUnitUsed, OpenGlSamplerState samplerState) {
			_context.LastUnitUsed = lastUnitUsed;
			// The reference comparison skips GL calls when the same sampler state is applied
			// again; on an emulator the parameters are re-sent on every call.
			if (_samplerState != samplerState || GraphicsDevice.Info.Emulator) {
				_samplerState = samplerState;
				OpenGlTextureHelper.TextureParameters(
					TextureTargetInternal,
					_samplerState.MinFilter,
					_samplerState.MagFilter,
					global::OpenTK.Graphics.ES20.TextureWrapMode.ClampToEdge,
					global::OpenTK.Graphics.ES20.TextureWrapMode.ClampToEdge,
					1
				);
			}
		}

		private void Init() {
			// The TextureId == 0 check makes a repeated Init a no-op while a name is held.
			if ( !IsDisposed && GraphicsDevice.Status == GraphicsDeviceStatus.Normal && _context.TextureId == 0 ) {
				_context.LastUnitUsed = 0;
				_samplerState = null;
				global::OpenTK.Graphics.ES20.GL.GenTextures(1, out _context.TextureId);
				Track( SurfaceSize( Format, Width, Height, LevelDescriptions.Length ) );
			}
		}

		private void DeInit() {
			if ( !IsDisposed && _context.TextureId > 0 ) {
				// With the device status not Normal the GL name is not deleted, only forgotten;
				// the id and tracked size are still cleared so a later Init generates a fresh
				// name.
				if ( GraphicsDevice.Status == GraphicsDeviceStatus.Normal ) {
					OpenGlTextureHelper.DeleteTexture(
						TextureBindingInternal,
						TextureTargetInternal,
						_context.TextureId,
						_context.LastUnitUsed
					);
				}
				_context.TextureId = 0;
				UnTrack( SurfaceSize( Format, Width, Height, LevelDescriptions.Length ) );
			}
		}

		protected override void SetDebugLabelInternal( string label ) {
			OpenGlTextureHelper.SetDebugLabel(
				GraphicsDevice,
				_context.TextureId,
				label
			);
		}

		protected override void OnContextLost() {
			DeInit();
		}

		protected override void OnContextReady() {
			Init();
		}

		/// <summary>
		/// DeInit runs before base.Dispose; DeInit does nothing once IsDisposed is true.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (disposing) {
				DeInit();
			}
			base.Dispose(disposing);
		}
	}
}
