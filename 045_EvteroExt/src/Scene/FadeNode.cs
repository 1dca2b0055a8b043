/*
 * Draws a black overlay whose opacity comes from Fade, over FadeRectangle, and while FadeEnabled
 * is set it accepts touch events itself. The overlay is drawn under temporary alpha-blend batch
 * states that are popped afterwards. Touches reaching TouchEvent are forwarded to Touch
 * subscribers, or simply accepted when there are none.
 */
using System;
using Evtero.Events;
using Evtero.Graphics;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;

namespace Evtero.Ext.Scene
{
    public class FadeNode : WidgetNode
    {
        private RectangleF? _rectangle;

        /// <summary>
        /// Overlay opacity in the 0..1 range, where 0.5 gives alpha 127.
        /// </summary>
        public float Fade;

        public bool FadeEnabled;

        public event Action<AbstractTouchEvent> Touch;

        public FadeNode(Game game, float fade) : base(game, 0)
        {
            Fade = fade;
            FadeEnabled = true;
            TouchEvent += (node, e) => OnTouchEvent(e);
        }

        public RectangleF FadeRectangle
        {
            // Without an explicit rectangle, the current projection is read on every access, so
            // the overlay follows projection changes.
            get { return _rectangle ?? Game.GetCurrentProjection(); }
            set { _rectangle = value; }
        }

        public override void DispatchEvent(Event e)
        {
            // While enabled, touch events are accepted here and never reach the base dispatch.
            // Other events, and all events while disabled, go to the base.
            if (FadeEnabled && e is AbstractTouchEvent)
            {
                e.Accept();
            }
            else
            {
                base.DispatchEvent(e);
            }
        }

        public override void Draw(RenderContext renderContext)
        {
            if (FadeEnabled)
            {
                // The top states are copied, switched to alpha blending with no effect and pushed,
                // then popped after the quad, so later drawing keeps the previous states.
                var batchStates = renderContext.BatchStateManager.PeekStates();
                batchStates.BlendState = RenderSupport.BlendStatesManager.AlphaBlend;
                batchStates.Effect = null;
                renderContext.BatchStateManager.PushStates(batchStates);

                var batch = renderContext.QuadBatch;
                batch.BeginBatch(null, 1);
                var rectangle = FadeRectangle;
                var origin = TransformModel.Origin;
                var transform = TransformModel.WorldTransform.Transform;
                // The cast truncates, so Fade 0.5 gives 127.5, which becomes 127.
                var color = new Color((byte)0, (byte)0, (byte)0, (byte)(255 * Fade));
                batch.AddQuad(ref rectangle, 0f, 0f, 0f, 0f, ref origin, ref transform, ref color);

                renderContext.BatchStateManager.PopStates();
            }

            // Base drawing runs after the overlay, whether or not the fade is enabled.
            base.Draw(renderContext);
        }

        private void OnTouchEvent(AbstractTouchEvent e)
        {
            if (FadeEnabled)
            {
                // Subscribers decide whether to accept the touch. With no subscribers the touch is
                // accepted.
                if (Touch != null)
                {
                    Touch(e);
                }
                else
                {
                    e.Accept();
                }
            }
        }
    }
}
