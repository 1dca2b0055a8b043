/*
 * Plays video in a scene through a VideoPlayer, in two forms. VideoSceneObject either receives a
 * player it never disposes, or creates one at initialize from the named stream and stops and
 * disposes it at deinitialize. VideoSceneObject2 builds on the base video object and keeps one
 * player for its whole life, which gets each new decoder at initialize and loses it at
 * deinitialize. Both draw the player's current frame and recompose the effect only when the
 * combined mask changes.
 */
using Evtero;
using Evtero.Components;
using Evtero.Content;
using Evtero.Graphics;
using Evtero.Graphics.Effects;
using Evtero.Media;
using Evtero.Models;
using Evtero.Renderers;
using Evtero.Video;

namespace Evtero.Scene.V1
{
	public class VideoSceneObject : Evtero.Scene.V2.SceneObject
	{
		#region Constants
		/// <summary>
		/// Both maps are built once per type. The Play, Stop and Loop entries act on VideoPlayer,
		/// so they need a player to exist.
		/// </summary>
		public static readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());
		public static readonly MethodMap MethodMap = RegisterMethods(new MethodMap());
		#endregion

		#region Fields
		readonly IContentManager _contentManager;
		readonly TextureRenderer _textureRenderer;
		/// <summary>
		/// True only while this object creates its own players. The constructor sets it from
		/// whether a player was passed, and assigning VideoPlayer clears it for good.
		/// </summary>
		bool _ownPlayer;
		Effect _effect;
		VideoPlayer _videoPlayer;
		uint _effectTypeMask;
		uint _currentEffectMask;

		#endregion

		#region Methods
		public override PropertyMap GetPropertyMap()
		{
			return PropertyMap;
		}
		public override MethodMap GetMethodMap()
		{
			return MethodMap;
		}
		protected static PropertyMap RegisterProperties(PropertyMap map)
		{
			map.Register<VideoSceneObject, StretchMode>("DimensionSource", (o, v) => o.TextureRenderer.StretchMode = v, o => o.TextureRenderer.StretchMode);
			map.Register<VideoSceneObject, string>("VideoName", (o, v) => o.VideoName = v, o => o.VideoName);
			map.Register<VideoSceneObject, bool>("Loop", (o, v) => o.VideoPlayer.Loop = v, o => o.VideoPlayer.Loop);
			return V2.SceneObject.RegisterProperties(map);
		}
		protected static MethodMap RegisterMethods(MethodMap map)
		{
			map.Register<VideoSceneObject>("Play", o => o.VideoPlayer.Start(0));
			map.Register<VideoSceneObject>("Stop", o => o.VideoPlayer.Stop());
			return V2.SceneObject.RegisterMethods(map);
		}
		#endregion

		#region Construct
		/// <summary>
		/// A passed player is shared, and its format and frame size are not read until
		/// OnInitialize.
		/// </summary>
		public VideoSceneObject(Game game, IContentManager manager, VideoPlayer vp = null)
			: base(game)
		{
			_contentManager = manager;
			_textureRenderer = new TextureRenderer();
			if (vp != null)
			{
				_videoPlayer = vp;
				_ownPlayer = false;
			}
			else
				_ownPlayer = true;
		}
		#endregion

		#region Properties
		public string VideoName { get; set; }
		public VideoPlayer VideoPlayer
		{
			get { return _videoPlayer; }
			// Any assigned player, including null, is treated as not owned, so it is never
			// disposed here; an owned player that it replaces is stopped and disposed.
			set
			{
				if (value != _videoPlayer)
				{
					if (_ownPlayer && _videoPlayer != null)
					{
						_videoPlayer.Stop();
						_videoPlayer.Dispose();
					}
					_ownPlayer = false;
					_videoPlayer = value;
					// Render parameters are read from the new player at once, so a player swapped
					// in while initialized draws with its own format and frame size. A null player
					// keeps the old parameters.
					if (_videoPlayer != null)
						SetRenderParameters(_videoPlayer.VideoDescription);
				}
			}
		}
		public TextureRenderer TextureRenderer { get { return _textureRenderer; } }
		#endregion

		#region Protected
		protected override void OnInitialize()
		{
			base.OnInitialize();
			// An owned player left from an earlier initialize was disposed at deinitialize, so it
			// is dropped here. A player is created only when owned and named; a missing stream or
			// unsupported format leaves it null.
			if (_ownPlayer)
				_videoPlayer = null;
			if (!string.IsNullOrEmpty(VideoName) && _ownPlayer)
			{
				System.IO.Stream fs = _contentManager.OpenStream(VideoName);
				if (fs != null)
                {
                    try
                    {
                        // If this throws, the stream is disposed and the exception goes on; when a
                        // decoder is found, the stream is left open here.
                        IVideoDecoder decoder = Game.MediaProviders.GetProvider<IVideoDecoderProvider>().GetVideoDecoder(fs);
                        if (decoder != null)
                            _videoPlayer = new VideoPlayer(Game.Platform, FramePulse, decoder);
                        else
                            fs.Dispose();
                    }
                    catch
                    {
                        fs.Dispose();
                        throw;
                    }
                }
            }
			// This also covers a player that was passed in or assigned before initialize.
			if (_videoPlayer != null)
				SetRenderParameters(_videoPlayer.VideoDescription);
		}
		private void SetRenderParameters(VideoDescription description)
		{
			// A null description leaves the earlier mask and source frame in place.
			if (description != null)
			{
				System.Type effectType = VideoFrameEffectBinder.DefaultBinder.VideoFormat2EffectType(description.FrameFormat);
				_effectTypeMask = EffectRegistrator.DefaultEffectRegistrator.GetInterfaceBit(effectType);
				// The source frame spans the whole decoded frame, for example 0, 0, 1280, 720 for
				// a 1280 by 720 video.
				_textureRenderer.SourceFrame = new Rectangle(0, 0, (int)description.FrameWidth, (int)description.FrameHeight);
			}
		}
		protected override void OnDeinitialize()
		{
			if (this.IsInitialized)
			{
				_textureRenderer.Texture = null;
				// The disposed player stays reachable through VideoPlayer until the next initialize:
				// the video slots' wilds stop it after their objects have left the scene.
				if (_ownPlayer && _videoPlayer != null)
				{
					_videoPlayer.Stop();
					_videoPlayer.Dispose();
				}
				base.OnDeinitialize();
			}
		}
		protected override void DrawSelf(RenderContext renderContext)
		{
			if (_videoPlayer != null)
			{
				VideoFrame frame = _videoPlayer.CurrentFrame;
				if (frame != null)
				{
					_textureRenderer.Texture = frame.FrameTexture;
					_textureRenderer.Size = Size;

					uint newEffectMask = _effectTypeMask;
					Effect objectEffect = RenderStates.Effect;
					// Example: a format bit of 0b0100 and an object effect mask of 0b0011 give
					// 0b0111; a new effect is composed only when this differs from the cached
					// mask.
					if (objectEffect != null)
						newEffectMask |= objectEffect.ImplementedInterfacesMask;
					if (_currentEffectMask != newEffectMask)
					{
						_currentEffectMask = newEffectMask;
						_effect = RenderSupport.EffectFactory.ComposeEffect(objectEffect, _effectTypeMask);
					}

					if (_effect != null)
					{
						VideoFrameEffectBinder.DefaultBinder.SetupEffect(_effect, frame);
						ModelEffectBinder.DefaultModelEffectBinder.ApplyModelsToEffect(ProcessedCustomModels, _effect);
					}

					// The push is paired with the pop after the draw so these states do not carry
					// into later draws; it happens even with a null effect.
					renderContext.BatchStateManager.PushStates(_effect);

					_textureRenderer.Draw(
						TransformModel.WorldTransform.Position,
						TransformModel.Origin,
						TransformModel.WorldTransform.Transform,
						TransformModel.WorldColor,
						renderContext.QuadBatch);

					renderContext.BatchStateManager.PopStates();
				}
			}
		}
		#endregion
	}

    public class VideoSceneObject2 : BaseVideoSceneObject
    {
		#region Constants
		public static readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());
		public static readonly MethodMap MethodMap = RegisterMethods(new MethodMap());
		#endregion

		#region Fields
        /// <summary>
        /// Created once in the constructor with no decoder and disposed only in Dispose, so it
        /// outlives every initialize and deinitialize cycle.
        /// </summary>
        private readonly VideoPlayer _videoPlayer;
		#endregion

		#region Methods
		public override PropertyMap GetPropertyMap()
		{
			return PropertyMap;
		}
		public override MethodMap GetMethodMap()
		{
			return MethodMap;
		}

		protected static MethodMap RegisterMethods(MethodMap map)
		{
			map.Register<VideoSceneObject2>("Play", o => o.VideoPlayer.Start(0));
			map.Register<VideoSceneObject2>("Stop", o => o.VideoPlayer.Stop());
			return V2.SceneObject.RegisterMethods(map);
		}
		protected static PropertyMap RegisterProperties(PropertyMap map)
		{
			// Loop is registered here, then the base adds DimensionSource, VideoName and the
			// shared scene object properties to the same map.
			map.Register<VideoSceneObject2, bool>("Loop", (o, v) => o.VideoPlayer.Loop = v, o => o.VideoPlayer.Loop);
			return BaseVideoSceneObject.RegisterProperties(map);
		}
		#endregion

		#region Construct
        public VideoSceneObject2(Game game, IContentManager manager) : base(game, manager)
		{
            _videoPlayer = new VideoPlayer(Game.Platform, FramePulse, null);
		}
		#endregion

		#region Properties
        public VideoPlayer VideoPlayer { get { return _videoPlayer; } }
		#endregion

		#region Protected
		protected override void OnDeinitialize()
		{
			// Detaches the decoder, so the player holds none between initializations while the
			// player itself stays for reuse.
			_videoPlayer.VideoDecoder = null;
		}
        protected override void Dispose(bool disposing)
        {
            if (disposing)
                _videoPlayer.Dispose();
            base.Dispose(disposing);
        }
        /// <summary>
        /// Receives the decoder the base class opened, possibly null, and hands it to the player.
        /// </summary>
        protected override void Initialize(IVideoDecoder decoder)
		{
            _videoPlayer.VideoDecoder = decoder;
		}
        /// <summary>
        /// The frame comes from the player, and a null frame makes the base class skip drawing.
        /// </summary>
        protected override VideoFrame PrepareVideoFrame()
		{
            return _videoPlayer.CurrentFrame;
		}
		#endregion
	}
}
