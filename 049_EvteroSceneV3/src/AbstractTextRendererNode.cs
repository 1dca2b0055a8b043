/*
 * A scene node that draws text through an ITextRenderer and exposes the renderer's settings as
 * named entries in a static property map. Most entries forward get and set straight to the
 * renderer. WatermarkColor is the exception: it lives in a ColorModel that the node owns. Update
 * and CalculateModels run the base step first and then recompute the watermark's world colour.
 * Draw places the text with the node's world transform and uses the watermark colour only while
 * the renderer reports IsWaterMarked.
 */
using Evtero;
using Evtero.Models;
using Evtero.Components;
using Evtero.Graphics;
using Evtero.Renderers;
namespace Evtero.Scene.V3
{
    public class AbstractTextRendererNode : AbstractNode
    {
        #region PropertyMap
        public static readonly PropertyMap PropertyMap = RegisterProperties(
            new PropertyMap()
            );

        public override PropertyMap GetPropertyMap() => PropertyMap;

        protected static new PropertyMap RegisterProperties(PropertyMap map)
        {
            // Spacing and SpacingF both write LetterSpacing; this int getter truncates toward
            // zero, so 2.7 set through SpacingF reads back as 2 here.
            map.Register<AbstractTextRendererNode, int>("Spacing",
                (o, v) =>
                {
                    o.TextRenderer.LetterSpacing = v;
                },
                o => (int)o.TextRenderer.LetterSpacing);

            map.Register<AbstractTextRendererNode, float>("SpacingF",
                (o, v) =>
                {
                    o.TextRenderer.LetterSpacing = v;
                },
                o => o.TextRenderer.LetterSpacing);

            map.Register<AbstractTextRendererNode, bool>("UseKerning",
                (o, v) =>
                {
                    o.TextRenderer.UseKerning = v;
                },
                o => o.TextRenderer.UseKerning);

            map.Register<AbstractTextRendererNode, bool>("UseAdvance",
                (o, v) =>
                {
                    o.TextRenderer.UseAdvance = v;
                },
                o => o.TextRenderer.UseAdvance,
                true);

            // Enum settings travel through the map as int and are cast both ways; C# enum casts do
            // not check range, so an int with no matching member is stored as is.
            map.Register<AbstractTextRendererNode, int>("StretchMode",
                (o, v) =>
                {
                    o.TextRenderer.StretchMode = (StretchMode)v;
                },
                o => (int)o.TextRenderer.StretchMode);

            map.Register<AbstractTextRendererNode, int>("StretchDirection",
                (o, v) =>
                {
                    o.TextRenderer.StretchDirection = (StretchDirection)v;
                },
                o => (int)o.TextRenderer.StretchDirection);

            map.Register<AbstractTextRendererNode, int>("HAlignment",
                (o, v) =>
                {
                    o.TextRenderer.HorizontalAlignment = (HAlignment)v;
                },
                o => (int)o.TextRenderer.HorizontalAlignment);

            map.Register<AbstractTextRendererNode, int>("VAlignment",
                (o, v) =>
                {
                    o.TextRenderer.VerticalAlignment = (VAlignment)v;
                },
                o => (int)o.TextRenderer.VerticalAlignment);

            // Text and MaxTextLength are passed to the renderer unchanged; any limit on length is
            // applied inside the renderer.
            map.Register<AbstractTextRendererNode, string>("Text",
                (o, v) =>
                {
                    o.TextRenderer.Text = v;
                },
                o => o.TextRenderer.Text);

            map.Register<AbstractTextRendererNode, int>("MaxTextLength",
                (o, v) =>
                {
                    o.TextRenderer.MaxLength = v;
                },
                o => o.TextRenderer.MaxLength);

            // Num and Format feed the renderer's Number and Format settings; EnableFormatter is a
            // separate switch forwarded the same way.
            map.Register<AbstractTextRendererNode, int>("Num",
                (o, v) =>
                {
                    o.TextRenderer.Number = v;
                },
                o => o.TextRenderer.Number);

            map.Register<AbstractTextRendererNode, bool>("EnableFormatter",
               (o, v) =>
               {
                   o.TextRenderer.EnableFormatter = v;
               },
               o => o.TextRenderer.EnableFormatter);

            map.Register<AbstractTextRendererNode, string>("Format",
                (o, v) =>
                {
                    o.TextRenderer.Format = v;
                },
                o => o.TextRenderer.Format,
                "{0}");

            map.Register<AbstractTextRendererNode, Size>("Size",
                (o, v) =>
                {
                    o.TextRenderer.Size = v;
                },
                o => o.TextRenderer.Size);

            // The colour is stored in the node's own ColorModel rather than the renderer, so it
            // passes through the world colour calculation in Update and CalculateModels before
            // Draw uses it.
            map.Register<AbstractTextRendererNode, Color>("WatermarkColor",
                (o, v) =>
                {
                    o.WatermarkColor.Color = v;
                },
                o => o.WatermarkColor.color,
                Color.White);

            map.Register<AbstractTextRendererNode, string>("Watermark",
                (o, v) =>
                {
                    o.TextRenderer.Watermark = v;
                },
                o => o.TextRenderer.Watermark);

            // The base node's entries are added after the text entries, into the same map.
            return AbstractNode.RegisterProperties(map);
        }
        #endregion

        /// <summary>
        /// Set once in the constructor; the property map and Draw all go through this one renderer.
        /// </summary>
        public readonly ITextRenderer TextRenderer;

        /// <summary>
        /// Created with the node. It keeps the watermark colour separate from TransformModel's
        /// colour so the two can be switched in Draw.
        /// </summary>
        public readonly ColorModel WatermarkColor = new ColorModel();

        public AbstractTextRendererNode(Game game, ITextRenderer renderer) : base(game)
        {
            TextRenderer = renderer;
        }

        #region BoundingRectCalculate
        /// <summary>
        /// Bounds start at the local origin (0,0) and take their width and height from the
        /// renderer's current drawing size.
        /// </summary>
        protected override void GetBoundingRect(BoundsCalculateOption option, out Rectangle bounds)
        {
            TextRenderer.GetDrawingSize(out var size);

            bounds.X = 0; bounds.Y = 0;
            bounds.Width = size.Width; bounds.Height = size.Height;
        }
        #endregion

        #region Update & Draw
        public override void Update(GameTime time, TransformModel transformModel, AbstractModel[] customModels)
        {
            base.Update(time, transformModel, customModels);

            // Runs after base.Update. The world colour is derived from ParentTransformModel when
            // it is set, otherwise from the transformModel passed in.
            WatermarkColor.CalculateWorldParams(ParentTransformModel ?? transformModel);
        }

        public override void CalculateModels(TransformModel transformModel, AbstractModel[] customModels)
        {
            base.CalculateModels(transformModel, customModels);

            // Same step as in Update, so a model calculation made outside an update also refreshes
            // the watermark colour.
            WatermarkColor.CalculateWorldParams(ParentTransformModel ?? transformModel);
        }

        public override void Draw(RenderContext renderContext)
        {
            // Position, origin and transform all come from the world transform that the base node
            // computes; only the colour argument depends on IsWaterMarked.
            TextRenderer.Draw(
                TransformModel.WorldTransform.Position,
                TransformModel.WorldTransform.Origin,
                TransformModel.WorldTransform.Transform,
                TextRenderer.IsWaterMarked ? WatermarkColor.worldColor : TransformModel.WorldColor,
                renderContext.QuadBatch
                );
        }
        #endregion
    }
}
