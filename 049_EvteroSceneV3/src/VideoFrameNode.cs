/*
 * Draws the current video frame's texture through an effect composed for the frame's format.
 * Setting FrameFormat maps the format to an effect interface bit. Draw combines that bit with the
 * effect currently on the batch state stack and recomposes only when the combination changes. It
 * binds frame and model parameters, then pushes the effect around the base texture draw.
 */
using Evtero.Graphics;
using Evtero.Graphics.Effects;
using Evtero.Models;
using Evtero.Video;

namespace Evtero.Scene.V3
{
    public class VideoFrameNode : TextureRendererNode
    {
        private AbstractModel[] _modelCollection;

        private VideoFrameFormat _format;
        private uint _effectTypeMask;

        private uint _currentEffectMask;
        private Effect _effect;
        
        public AbstractVideoFrame VideoFrame;
        
        public VideoFrameNode(Game game) : base(game)
        {
            // Starts with the empty collection until the first Update supplies the real one.
            _modelCollection = EmptyModelCollection;
        }

        public VideoFrameFormat FrameFormat
        {
            get => _format;
            set
            {
                _format = value;
                var type = VideoFrameEffectBinder.DefaultBinder.VideoFormat2EffectType(_format);
                // A format with no associated effect type yields a mask of 0.
                _effectTypeMask = type != null ? (uint) EffectRegistrator.DefaultEffectRegistrator.GetInterfaceBit(type) : default;
            }
        }

        public override void Update(GameTime time, TransformModel transformModel, AbstractModel[] customModels)
        {
            base.Update(time, transformModel, customModels);
            // Keeps the caller's array reference so Draw can apply the same models to the effect.
            _modelCollection = customModels;
        }

        public override void Draw(RenderContext renderContext)
        {
            if (VideoFrame != null)
            {
                uint sampleMask = _effectTypeMask;
                var baseEffect = renderContext.BatchStateManager.PeekStates().Effect;
                if (baseEffect != null)
                    sampleMask |= baseEffect.ImplementedInterfacesMask;
                if (_currentEffectMask != sampleMask)
                {
                    _currentEffectMask = sampleMask;
                    // Composition uses the base effect plus only the format's bit. sampleMask
                    // serves solely as the cache key.
                    _effect = RenderSupport.EffectFactory.ComposeEffect(baseEffect, _effectTypeMask);
                }
                if (_effect != null)
                {
                    VideoFrameEffectBinder.DefaultBinder.SetupEffect(_effect, VideoFrame);
                    ModelEffectBinder.DefaultModelEffectBinder.ApplyModelsToEffect(_modelCollection, _effect);
                }
                TextureRenderer.Texture = VideoFrame.FrameTexture;
                renderContext.BatchStateManager.PushStates(_effect);
                base.Draw(renderContext);
                // Popping after the base draw restores the effect state that was on the stack
                // before this node.
                renderContext.BatchStateManager.PopStates();
            }
        }
    }
}
