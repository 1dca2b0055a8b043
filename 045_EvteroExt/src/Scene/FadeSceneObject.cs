/*
 * A full-screen black overlay whose opacity is Fade and which accepts every touch inside the
 * current projection, so the touch goes no further. The rectangle is read once when the object is
 * built. DrawSelf pushes alpha blending with no effect, queues one quad and pops the states.
 */
using Evtero.Content;
using Evtero.Events;
using Evtero.Graphics;
using Evtero.Scene;
using Evtero.Scene.V2;

namespace Evtero.Ext.Scene
{
    public class FadeSceneObject : SceneObject
    { 
        private readonly RectangleF _rectangle;
        public float Fade;

        /// <summary>
        /// The form the UI code calls: no content manager (the overlay loads nothing).
        /// </summary>
        public FadeSceneObject(Game game, float fade)
            : this(game, null, fade)
        {
        }

        public FadeSceneObject(Game game, IContentManager manager, float fade)
            : base(game, manager)
        {
            Fade = fade;
            // The projection is read only here, so a later change in projection is not followed.
            _rectangle = Game.GetCurrentProjection();

            // The touch area is the projection truncated to integers.
            TouchableArea = new Rectangle((int)_rectangle.X, (int)_rectangle.Y, (int)_rectangle.Width, (int)_rectangle.Height);
            IsTouchable = true;
        }

        protected override void OnTouch(AbstractTouchEvent e)
        {
            e.Accept();
        }

        protected override void DrawSelf(RenderContext renderContext)
        {
            var manager = renderContext.BatchStateManager;
            var states = manager.PeekStates();
            states.BlendState = RenderSupport.BlendStatesManager.AlphaBlend;
            // Clearing the effect keeps an inherited effect, such as a blur, off the overlay.
            states.Effect = null;
            manager.PushStates(states);
            var rectangle = _rectangle;
            var origin = Vector2D.Zero;
            var transform = Matrix2D.Identity;
            // Fade 0.5 gives alpha 127, because the cast truncates 127.5.
            var color = new Color(0, 0, 0, (int)(255 * Fade));
            var quadBatch = renderContext.QuadBatch;
            quadBatch.BeginBatch(null);
            quadBatch.AddQuad(ref rectangle, 0f, 0f, 1f, 1f, ref origin, ref transform, ref color);
            manager.PopStates();
        }
    }
}
