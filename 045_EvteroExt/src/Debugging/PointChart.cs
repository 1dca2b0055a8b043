/*
 * A debug scene object that draws one line graph per Series on top of a translucent yellow frame.
 * Initialize builds the frame from the model's position and size, and gives each series the same
 * area and a 1x1 texture in its color. On each draw every series first samples a value and is
 * drawn as a line strip, and the frame is drawn after it, all under non-premultiplied alpha
 * blending. The geometry is fixed in Initialize, so later moves or resizes are not followed.
 */
using Evtero.Graphics;

namespace Evtero.Ext.Debugging
{
    public class PointChart : Evtero.Scene.V2.SceneObject
    {
        private readonly Series[] _series;
        private VertexPosition2DTexture[] _boundsVertexData;
        private Graphics.Texture2D _boundsTexture;

        public PointChart(Series[] series,Game game) : base(game)
        {
            _series = series;
        }

        public override void Initialize()
        {
            base.Initialize();
            // A 1x1 solid texture, and every vertex uses texture coordinate zero, so each line
            // takes that one color.
            _boundsTexture = RenderSupport.TextureManager.GetResource(new TextureDescription
            {
                Color = new Color(255, 255, 0, 160),
                Size = new Size(1, 1),
                PremultipliedAlpha = false
            });
            // Traced as one line strip, the seven points outline the rectangle, closing back at
            // (0,0), then run up the left edge to mid-height and across the horizontal midline.
            _boundsVertexData = new VertexPosition2DTexture[7];
            _boundsVertexData[0] = new VertexPosition2DTexture(new Vector2D(0,0)+Model.Position,Vector2D.Zero);
            _boundsVertexData[1] = new VertexPosition2DTexture(new Vector2D(0,model.Size.Height)+Model.Position, Vector2D.Zero);
            _boundsVertexData[2] = new VertexPosition2DTexture(new Vector2D(model.Size.Width, model.Size.Height)+Model.Position, Vector2D.Zero);
            _boundsVertexData[3] = new VertexPosition2DTexture(new Vector2D(model.Size.Width, 0)+Model.Position, Vector2D.Zero);
            _boundsVertexData[4] = new VertexPosition2DTexture(new Vector2D(0, 0) + Model.Position, Vector2D.Zero);
            _boundsVertexData[5] = new VertexPosition2DTexture(new Vector2D(0, model.Size.Height/2) + Model.Position, Vector2D.Zero);
            _boundsVertexData[6] = new VertexPosition2DTexture(new Vector2D(model.Size.Width, model.Size.Height/2) + Model.Position, Vector2D.Zero);
            foreach (Series series in _series)
            {
                // Every series shares the chart's area, so the graphs overlay one another.
                series.Dimensions = model.Size;
                series.Position = model.Position;
                series.Texture = RenderSupport.TextureManager.GetResource(new TextureDescription
                {
                    Color = series.Color,
                    Size = new Size(1, 1),
                    PremultipliedAlpha = false
                });
            }


        }
        public override void Draw(GameTime time, SpriteBatchManager manager)
        {
            // The push and pop must pair up so that later drawing gets its blend state back.
            manager.PushStates(Game.RenderSupport.BlendStatesManager.NonPremultAlphaBlend);
            DrawPlot(manager);
            DrawBounds(manager);
            manager.PopStates();
            
        }

        private void DrawBounds(SpriteBatchManager manager)
        {
            manager.DrawNonIndexed(PrimitiveType.LineStrip, _boundsTexture, _boundsVertexData, _boundsVertexData.Length);
            
        }

        private void DrawPlot(SpriteBatchManager manager)
        {
            foreach (Series series in _series)
            {
                // Sampling is tied to draw calls, so a series' skipFrames counts drawn frames.
                series.Update();
                manager.DrawNonIndexed(PrimitiveType.LineStrip, series.Texture, series.Vertices, series.Vertices.Length);
            }
        }
        
    }
}
