/*
 * Collects optional processors through chained With calls and turns them into a
 * NodeShowingProcessors on Get, where any slot not set becomes a no-op. Every animated processor
 * it creates shares the frame pulse given at construction.
 */
using Evtero;
using Evtero.Ext.Scene;
using Evtero.Components;
using Evtero.Scene.V3;
using Evtero.Utils;

namespace ZALVETIA.Common.UserInterface.ShowingProcessors
{
    public class NodeShowingProcessorsBuilder : INodeShowingProcessorsBuilder
    {
        private readonly IFramePulse _framePulse;
        private INodeShowingProcessor<FadeWidgetNode> _fadeProcessor;
        private INodeShowingProcessor<AbstractNode> _scaleProcessor;
        private INodeShowingProcessor<GameComponent> _canvasProcessor;

        public static NodeShowingProcessorsBuilder Empty(IFramePulse framePulse)
        {
            return new NodeShowingProcessorsBuilder(framePulse);
        }

        public NodeShowingProcessorsBuilder(IFramePulse framePulse)
        {
            _framePulse = framePulse;
        }

        /// <summary>
        /// Clamps fade into the range 0 to 1 before use, so 1.4 becomes 1 and -0.2 becomes 0.
        /// </summary>
        public NodeShowingProcessorsBuilder WithFade(float fade)
        {
            fade = MathHelper.Clamp(fade, 0, 1);
            _fadeProcessor = new FadeProcessor(_framePulse, fade);
            return this;
        }

        public NodeShowingProcessorsBuilder WithScale()
        {
            _scaleProcessor = new ScaleProcessor(_framePulse);
            return this;
        }

        public NodeShowingProcessorsBuilder WithCanvas()
        {
            _canvasProcessor = new CanvasProcessor();
            return this;
        }

        /// <summary>
        /// Successive calls without Reset hand the same processor instances to each returned group.
        /// </summary>
        public NodeShowingProcessors Get()
        {
            return new NodeShowingProcessors(_scaleProcessor, _fadeProcessor, _canvasProcessor);
        }

        /// <summary>
        /// Clears the chosen processors so the next Get yields only no-ops; the frame pulse is
        /// kept.
        /// </summary>
        public void Reset()
        {
            _scaleProcessor = null;
            _fadeProcessor = null;
            _canvasProcessor = null;
        }
    }
}
