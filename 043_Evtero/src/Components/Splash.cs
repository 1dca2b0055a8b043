/*
 * Draws one splash texture over the default projection area: the constructor places the renderer
 * at the planes' origin, sizes it to their width and height and stretches uniform-to-fill.
 * OnInitialize loads the texture named at construction, and Draw renders it between a pushed and a
 * popped batch state.
 */
using Evtero.Content;
using Evtero.Graphics;
using Evtero.Graphics.Effects;
using Evtero.Graphics.States;
using Evtero.Renderers;
using Evtero.Utils;

namespace Evtero.Components
{
    public class Splash : GameComponent
    {
        private readonly IContentManager _contentManager;
        private readonly string _splashName;
        public readonly TextureRenderer TextureRenderer;
        public Vector2D Position;
        public string SplashName;

        public Splash(Game game, IContentManager contentManager, string splashName)
            : base(game)
        {
            _splashName = splashName;
            _contentManager = contentManager;
            TextureRenderer = new TextureRenderer();
            TextureRenderer.StretchMode = StretchMode.UniformToFill;
            RectangleF planes = RenderSupport.DefaultProjectionState.Description.Planes;
            Position.X = planes.X;
            Position.Y = planes.Y;
            // The sizes are truncated to int, e.g. 1279.6 becomes 1279.
            TextureRenderer.Size.Width = (int) planes.Width;
            TextureRenderer.Size.Height = (int) planes.Height;
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
            // A null or empty name leaves Texture unset.
            if (!string.IsNullOrEmpty(_splashName))
            {
                TextureRenderer.Texture = _contentManager.Load<Texture2D>(_splashName);
            }
        }

        public override void Draw(RenderContext renderContext)
        {
            // This push must be matched by the PopStates below so that states set before Draw are
            // restored for later drawing.
            renderContext.BatchStateManager.PushStates(null, null, null, null, null, null);
            TextureRenderer.Draw(Position, Vector2D.Zero, Matrix2D.Identity, Color.White, renderContext.QuadBatch);
            renderContext.BatchStateManager.PopStates();
        }
    }
}
