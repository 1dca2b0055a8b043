/*
 * Groups the scale, fade and canvas processors applied when a node is shown, filling each missing
 * one with a no-op, and offers two preset groupings.
 */
using Evtero;
using Evtero.Ext.Scene;
using Evtero.Scene.V3;
using Evtero.Components;

namespace ZALVETIA.Common.UserInterface.ShowingProcessors
{
    public class NodeShowingProcessors
    {
        public INodeShowingProcessor<AbstractNode> ScaleProcessor { get; } = new FakeProcessor<AbstractNode>();
        public INodeShowingProcessor<FadeWidgetNode> FadeProcessor { get; } = new FakeProcessor<FadeWidgetNode>();
        public INodeShowingProcessor<GameComponent> CanvasProcessor { get; } = new FakeProcessor<GameComponent>();

        /// <summary>
        /// Property initializers run before this body, so a null argument keeps the no-op processor
        /// in that slot.
        /// </summary>
        public NodeShowingProcessors(INodeShowingProcessor<AbstractNode> scaleProcessor, INodeShowingProcessor<FadeWidgetNode> fadeProcessor, INodeShowingProcessor<GameComponent> canvasProcessor)
        {
            ScaleProcessor = scaleProcessor ?? ScaleProcessor;
            FadeProcessor = fadeProcessor ?? FadeProcessor;
            CanvasProcessor = canvasProcessor ?? CanvasProcessor;
        }

        /// <summary>
        /// Releases all three in turn; no-op slots do nothing.
        /// </summary>
        public void ReleaseAll()
        {
            ScaleProcessor.Release();
            FadeProcessor.Release();
            CanvasProcessor.Release();
        }

        /// <summary>
        /// Popups get scale and fade animations, while their canvas slot stays a no-op.
        /// </summary>
        public static NodeShowingProcessors GetPopupShowingProcessors(IFramePulse pulse, float fade)
        {
            var scaleProcessor = new ScaleProcessor(pulse);
            var fadeProcessor = new FadeProcessor(pulse, fade);
            return new NodeShowingProcessors(scaleProcessor, fadeProcessor, null);
        }

        /// <summary>
        /// Screens only hide the canvas; scale and fade stay no-ops.
        /// </summary>
        public static NodeShowingProcessors GetScreenShowingProcessors(IFramePulse pulse, float fade)
        {
            return new NodeShowingProcessors(null, null, new CanvasProcessor());
        }
    }
}
