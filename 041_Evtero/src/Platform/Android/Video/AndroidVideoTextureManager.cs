/*
 * Owns the chain that lets a video decoder draw into a GL texture: an OpenGLExternalTexture, a
 * SurfaceTexture bound to its GL id, and a Surface wrapping that SurfaceTexture for the player to
 * render into. ChangeResolution tears the chain down and rebuilds it at a new size, returning the
 * new Surface. A frame signal from the SurfaceTexture marks the content for update and raises
 * FrameAvailable, and the next GetTexture latches that frame into the texture.
 */
using System;
using Android.Graphics;
using Evtero.Exceptions;
using Evtero.Graphics;
using Evtero.Platform.Android.Graphics.OpenGL;
using Evtero.Utils;
using Object = Java.Lang.Object;

namespace Evtero.Platform.Android.Video {
	internal class AndroidVideoTextureManager : Disposable {
		private readonly IGraphicsDevice _graphicsDevice;
		private OpenGLExternalTexture _texture;
		private SurfaceTexture _surfaceTexture;
		private global::Android.Views.Surface _surface;
		private FrameTextureStatus _textureStatus;

		[Flags]
		private enum FrameTextureStatus {
			NoUpdateRequired,
			ContentUpdateRequired
		}

		public event Action FrameAvailable;

		public AndroidVideoTextureManager(IGraphicsDevice graphicsDevice) {
			_graphicsDevice = graphicsDevice;
			// Starts as needing an update so the first GetTexture after a surface exists latches
			// without waiting for a frame signal.
			_textureStatus = FrameTextureStatus.ContentUpdateRequired;
		}

		public Texture2D GetTexture() {
			if (_textureStatus != FrameTextureStatus.NoUpdateRequired) {
				UpdateTextureContent();
			}
			// Null whenever no surface chain exists.
			return _texture;
		}

		public void Reset() {
			ReleaseVideoSurface();
			// After Reset, GetTexture returns null until ChangeResolution builds a new chain.
			_textureStatus = FrameTextureStatus.NoUpdateRequired;
		}

		public global::Android.Views.Surface ChangeResolution(in Size textureSize) {
			var size = textureSize;
			// A zero size throws before any teardown, so the existing chain survives.
			if(Size.IsValueZero(ref size)) {
				throw new EvteroOperationFailedException( "FrameBounds cant be zero" );
			}
			ReleaseVideoSurface();
			return CreateVideoSurface(in textureSize);
		}

		protected override void Dispose(bool disposing) {
			if (disposing) {
				ReleaseVideoSurface();
			}
		}

		public bool IsSizeUpdateRequired(in Size requiredSize) {
			if(_texture == null) {
				return true;
			}
			return _texture.Width != requiredSize.Width || _texture.Height != requiredSize.Height;
		}

		private void UpdateTextureContent() {
			if (_surfaceTexture != null) {
				// The status is cleared before latching, so a frame signalled during
				// UpdateTexImage sets it again and is not skipped.
				_textureStatus = FrameTextureStatus.NoUpdateRequired;
				_surfaceTexture.UpdateTexImage();
			}
		}

		private global::Android.Views.Surface CreateVideoSurface(in Size size) {
			_texture = new OpenGLExternalTexture(_graphicsDevice, SurfaceFormat.Rgba, size.Width, size.Height);
			_surfaceTexture = new SurfaceTexture(_texture._context.TextureId);
			// The buffer size matches the texture, so the producer delivers frames at the texture
			// resolution.
			_surfaceTexture.SetDefaultBufferSize(_texture.Width, _texture.Height);
			_surfaceTexture.FrameAvailable += OnNewFrameAvailable;
			_surface = new global::Android.Views.Surface(_surfaceTexture);
			return _surface;
		}

		/// <summary>
		/// Releases the Surface, then the SurfaceTexture, then the GL texture; the null check makes
		/// repeated calls a no-op.
		/// </summary>
		private void ReleaseVideoSurface() {
			if (_surfaceTexture != null) {
				_surfaceTexture.FrameAvailable -= OnNewFrameAvailable;
				_surface.Release();
				_surface.Dispose();
				_surface = null;
				_surfaceTexture.Release();
				_surfaceTexture.Dispose();
				_surfaceTexture = null;
				_texture.Dispose();
				_texture = null;
			}
		}

		private void OnNewFrameAvailable(object sender, SurfaceTexture.FrameAvailableEventArgs e) {
			_textureStatus = FrameTextureStatus.ContentUpdateRequired;
			FrameAvailable?.Invoke();
		}
	}
}
