/*
 * Draws the current VideoFrame's texture through the texture renderer, wrapped in an effect that
 * combines the active effect with the one the video's frame format needs. The VideoDescription
 * setter picks that format effect's interface bit and sets the source rectangle to the full frame.
 * DrawSelf composes and caches the combined effect, binds the frame and the custom models to it,
 * and pushes it around the base draw.
 */
using System;
using Evtero.Graphics;
using Evtero.Graphics.Effects;
using Evtero.Models;
using Evtero.Video;
using Evtero.Renderers;

namespace Evtero.Scene.V2
{
    /// <summary>
    ///     Renderer of the frame
    /// </summary>
    public class VideoFrameSceneObject : TextureRendererSceneObject
    {
        private VideoDescription _videoDescription;

        private uint _effectTypeMask;

        private uint _currentEffectMask;

        private Effect _effect;

        /// <summary>
        ///     Actual frame for displaying
        /// </summary>
        public VideoFrame VideoFrame;
                
        public VideoFrameSceneObject(Game game)
            : base(game)
        {
        }

        /// <summary>
        ///     Video description of current video
        /// </summary>
        public VideoDescription VideoDescription
        {
            get { return _videoDescription; }
            // Only a non-null new description updates the mask and the source frame; setting null
            // keeps the previous values.
            set
            {
                if (_videoDescription != value)
                {
                    _videoDescription = value;

                    if (_videoDescription != null)
                    {
                        Type type = VideoFrameEffectBinder.DefaultBinder
                            .VideoFormat2EffectType(_videoDescription.FrameFormat);

                        _effectTypeMask = EffectRegistrator.DefaultEffectRegistrator
                            .GetInterfaceBit(type);

                        // Frame dimensions are cast to int, so the rectangle covers the whole
                        // frame, for example 0,0 to 1920 by 1080.
                        TextureRenderer.SourceFrame = new Rectangle(
                            0, 0, (int) _videoDescription.FrameWidth, (int) _videoDescription.FrameHeight);
                    }
                }
            }
        }

        protected override void DrawSelf(RenderContext renderContext)
        {
            if (VideoFrame != null)
            {
                // recompute requested effect
                uint requestedMask = _effectTypeMask;
                Effect current = RenderStates.Effect;
                if (current != null)
                {
                    requestedMask |= current.ImplementedInterfacesMask;
                }

                // if we need new combination
                if (_currentEffectMask != requestedMask)
                {
                    _currentEffectMask = requestedMask;
                    _effect = RenderSupport.EffectFactory.ComposeEffect(current, _effectTypeMask);
                }

                if (_effect != null)
                {
                    VideoFrameEffectBinder.DefaultBinder.SetupEffect(_effect, VideoFrame);
                    ModelEffectBinder.DefaultModelEffectBinder
                        .ApplyModelsToEffect(ProcessedCustomModels, _effect);
                }

                TextureRenderer.Texture = VideoFrame.FrameTexture;

                // Push and pop bracket the base draw, so the composed effect, which may be null,
                // applies only to this texture.
                renderContext.BatchStateManager.PushStates(_effect);
                base.DrawSelf(renderContext);
                renderContext.BatchStateManager.PopStates();
            }
        }
    }
}
