/*
 * Draws a black translucent overlay and, while enabled, keeps touches from going further. Draw
 * adds one quad over FadeRectangle, which falls back to the game's current projection if never
 * set, before the base drawing. DispatchEvent accepts touch events without passing them on. The
 * node's own touch handler forwards to Touch when it has subscribers and otherwise accepts the
 * event.
 */
using System;
using Evtero.Events;
using Evtero.Graphics;
using Evtero.Graphics.Batching;
using Evtero.Scene.V3.Widgets;

namespace Evtero.Ext.Scene
{
   public class FadeWidgetNode : WidgetNode
   {
      public float Fade;
      public bool FadeEnabled;
      private RectangleF? _rectangle;

      public event Action<AbstractTouchEvent> Touch;

      public FadeWidgetNode(Game game, float fade) : base(game, 0)
      {
         Fade = fade;
         FadeEnabled = true;
         TouchEvent += OnTouchEvent;
      }

      public RectangleF FadeRectangle
      {
         set { _rectangle = value; }
         get { return _rectangle ?? Game.GetCurrentProjection(); }
      }

      public override void DispatchEvent(Event e)
      {
         // Touch events are consumed here while fading is enabled; all other events, and every
         // event when it is disabled, go through normal dispatch.
         if (FadeEnabled && e is AbstractTouchEvent)
         {
            e.Accept();
            return;
         }

         base.DispatchEvent(e);
      }

      public override void Draw(RenderContext renderSupport)
      {
         if (FadeEnabled)
         {
            var states = renderSupport.BatchStateManager.PeekStates();
            states.BlendState = RenderSupport.BlendStatesManager.AlphaBlend;
            states.Effect = null; //hack: reset effect
            renderSupport.BatchStateManager.PushStates(states);
            var quadBatch = renderSupport.QuadBatch;
            quadBatch.BeginBatch(null, 1);
            // Alpha is 255 × Fade truncated to a byte, so Fade is taken in the range 0 to 1; 0.5
            // gives 127.
            quadBatch.AddQuad(FadeRectangle, 0, 0, 0, 0, TransformModel.Origin, TransformModel.WorldTransform.Transform, new Color((byte) 0, (byte) 0, (byte) 0, (byte) (255f * Fade)));
            renderSupport.BatchStateManager.PopStates();
         }

         base.Draw(renderSupport);
      }

      private void OnTouchEvent(WidgetNode widget, AbstractTouchEvent e)
      {
         if (FadeEnabled)
         {
            if (Touch != null)
            {
               Touch(e);
               return;
            }

            e.Accept();
         }
      }
   }
}
