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

        public FadeSceneObject(Game game, IContentManager manager, float fade)
            : base(game, manager)
        {
            Fade = fade;
            _rectangle = new RectangleF(Game.GraphicsDevice.CoordinateSystem.Left,
                Game.GraphicsDevice.CoordinateSystem.Top, Game.GraphicsDevice.CoordinateSystem.Width,
                Game.GraphicsDevice.CoordinateSystem.Height);

            // The overlay covers the whole coordinate space and accepts every touch, which blocks
            // input to whatever lies beneath it.
            TouchableArea = new Rectangle((int)_rectangle.X, (int)_rectangle.Y, (int)_rectangle.Width, (int)_rectangle.Height);
            IsTouchable = true;
            TouchEvent += (sender, @event) => @event.Accept();
        }

        protected override bool DrawSelf(GameTime time, SpriteBatchManager manager)
        {
            // The current states are copied with alpha blending and no effect, so the overlay is
            // not affected by an inherited effect.
            var states = manager.PeekStates();
            states.BlendState = RenderSupport.BlendStatesManager.AlphaBlend;
            states.Effect = null;
            manager.PushStates(states);
            // Fade is expected to be in [0, 1]. It maps onto black's alpha, so 0.5 gives alpha
            // 127.
            manager.Draw(null, _rectangle, Rectangle.Empty, new Color(0,0,0, (byte) (255*Fade)));
            manager.PopStates();
            return true;
        }
    }
}
