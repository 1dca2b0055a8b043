/*
 * Draws decoded video frames for a scene object and leaves decoder handling and frame supply to
 * subclasses. At initialize it opens the named stream and asks the media providers for a decoder.
 * It passes that decoder to the abstract Initialize, then records the frame format's effect bit
 * and the frame size. Each draw takes a frame from PrepareVideoFrame and recomposes the effect
 * only when the combined effect mask changes. It binds the frame and custom models to the effect
 * and draws the texture inside a pushed state scope.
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
    public abstract class BaseVideoSceneObject : Evtero.Scene.V2.SceneObject
    {
		#region Constants
		/// <summary>
		/// The map is built once per type when the class loads. Subclasses fill a fresh map with
		/// their own entries and chain into RegisterProperties here.
		/// </summary>
		public static readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());
		#endregion

		#region Fields
		readonly IContentManager _manager;
        private readonly TextureRenderer _textureRenderer;
        /// <summary>
        /// _effectTypeMask is the interface bit of the effect the frame format needs.
        /// _currentEffectMask caches the last combined mask so the effect is composed again only
        /// when that mask changes. Both start at zero.
        /// </summary>
        private uint _effectTypeMask;
        private uint _currentEffectMask;
        private Effect _effect;
		#endregion

		#region Methods
		public override PropertyMap GetPropertyMap()
		{
			return PropertyMap;
		}

		protected static PropertyMap RegisterProperties(PropertyMap map)
		{
			// DimensionSource reads and writes the renderer's stretch mode directly, so it has no
			// field of its own.
			map.Register<BaseVideoSceneObject, StretchMode>("DimensionSource", (o, v) => o._textureRenderer.StretchMode = v, o => o._textureRenderer.StretchMode);
			map.Register<BaseVideoSceneObject, string>("VideoName", (o, v) => o.VideoName = v, o => o.VideoName);
			return V2.SceneObject.RegisterProperties(map);
		}
		#endregion

		#region Construct
		protected BaseVideoSceneObject(Game game, IContentManager manager)
			: base(game)
		{
			_manager = manager;
			_textureRenderer = new TextureRenderer();
		}
		#endregion

		#region Properties
		public string VideoName { get; set; }
		#endregion

		#region Protected
		protected override void OnInitialize()
		{
			if (!string.IsNullOrEmpty(VideoName))
			{
				System.IO.Stream fs = _manager.OpenStream(VideoName);
				if (fs != null)
                {
                    IVideoDecoder decoder;
                    try
                    {
                        // If the provider lookup or the decoding throws, the stream is disposed
                        // before the exception goes on, because nothing else holds it.
                        decoder = Game.MediaProviders.GetProvider<IVideoDecoderProvider>().GetVideoDecoder(fs);
                    }
                    catch
                    {
                        fs.Dispose();
                        throw;
                    }
                    // No decoder takes the stream over, so it is closed here.
                    if (decoder == null)
                        fs.Dispose();
                    // Initialize is called even with a null decoder, and SetRenderParameters then
                    // leaves the earlier mask and source frame as they were.
                    Initialize(decoder);
                    SetRenderParameters(decoder);
                }
			}
		}
		protected override void OnDeinitialize()
		{
            // Only the texture reference is dropped; the decoder is left to the subclass.
            _textureRenderer.Texture = null;
		}
		protected void SetRenderParameters(IVideoDecoder decoder)
		{
			if (decoder != null)
			{
                VideoDescription description = decoder.Description;
				System.Type effectType = VideoFrameEffectBinder.DefaultBinder.VideoFormat2EffectType(description.FrameFormat);
				_effectTypeMask = EffectRegistrator.DefaultEffectRegistrator.GetInterfaceBit(effectType);
                _textureRenderer.SourceFrame = new Rectangle(0, 0, (int)description.FrameWidth, (int)description.FrameHeight);
			}
		}
		protected override void DrawSelf(RenderContext renderContext)
		{
            VideoFrame frame = PrepareVideoFrame();
            if (frame != null)
            {
                _textureRenderer.Texture = frame.FrameTexture;
                _textureRenderer.Size = Size;

                uint newEffectMask = _effectTypeMask;
                Effect objectEffect = RenderStates.Effect;
                // Example: a frame mask of 0b0100 with an object effect implementing 0b0011 gives
                // 0b0111, and the effect is recomposed only if the cached mask differs from that.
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

				// States are pushed even when _effect is null, and each push is matched by the pop
				// after the draw, so these states do not reach later draws.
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
        protected abstract void Initialize(IVideoDecoder decoder);
        protected abstract VideoFrame PrepareVideoFrame();
		#endregion
	}
}
