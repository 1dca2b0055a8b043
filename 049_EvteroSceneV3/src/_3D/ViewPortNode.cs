/*
 * Scene node that, on each update with a rasterizer context attached, converts its Viewport
 * rectangle into a screen viewport and stores it in that context. The rectangle is shifted by the
 * node's world X and Y and mapped using the default projection planes, with the current display
 * mode size as the client area. The context then takes a rasterizer state built from the default
 * scissor-test setting, together with the default scissor rectangle. Without a context only the
 * base update runs.
 */
namespace Evtero.Scene.V3._3D
{
    using Evtero.Graphics;
    using Evtero.Graphics.States;
    using Evtero.Models;

    public class ViewPortNode : AbstractNode
    {
        public RasterizerContext RasterizerContext;

        public Rectangle Viewport;

        public ViewPortNode(Game game) : base(game) { }

        #region Methods

        public override void Update(GameTime time, TransformModel transformModel, AbstractModel[] customModels)
        {
            base.Update(time, transformModel, customModels);

            if (this.RasterizerContext != null)
            {
                var defaultViewProjectionState = this.RenderSupport.DefaultProjectionState;
                RectangleF viewport;
                // Only X and Y are shifted; example: Viewport X 10 at world X 5 gives 15, and
                // width and height stay unchanged.
                viewport.X = this.Viewport.X + this.TransformModel.WorldTransform.Position.X;
                viewport.Y = this.Viewport.Y + this.TransformModel.WorldTransform.Position.Y;
                viewport.Width = this.Viewport.Width;
                viewport.Height = this.Viewport.Height;
                var projectionPlanes = defaultViewProjectionState.Description.Planes;
                Rectangle clientRectangle;
                clientRectangle.X = 0;
                clientRectangle.Y = 0;
                clientRectangle.Width = this.Game.GameView.CurrentDisplayMode.Width;
                clientRectangle.Height = this.Game.GameView.CurrentDisplayMode.Height;
                ViewPort.ScreenRectangle(ref viewport, ref projectionPlanes, ref clientRectangle, out this.RasterizerContext.ViewPort);

                var defaultRasterizerContext = this.RenderSupport.DefaultRasterizerContext;
                var scissorTestEnabled = defaultRasterizerContext.State.Description.ScissorTestEnable;
                this.RasterizerContext.State = this.RenderSupport.RasterizerStatesManager.GetState(scissorTestEnabled, true);
                this.RasterizerContext.Scissor = defaultRasterizerContext.Scissor;
            }
        }

        #endregion
    }
}
