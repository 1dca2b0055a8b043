/*
 * Scene object that exposes a text renderer's settings as named properties and draws its text each
 * frame. A static property map is filled once through RegisterProperties, each entry pairing a
 * name with a setter, a getter and a fallback value, and is then handed to
 * SceneObject.RegisterProperties for the inherited entries. Update refreshes the watermark color's
 * world values from the transform model. DrawSelf sizes the renderer to the bounding rectangle,
 * then draws with either that color or the transform's world color.
 */
using Evtero.Components;
using Evtero.Graphics;
using Evtero.Models;
using Evtero.Renderers;

namespace Evtero.Scene.V2
{
    public class AbstractTextRendererSceneObject : SceneObject
    {
        /// <summary>
        /// Built once per type during static initialization; BitmapTextSceneObject hides it with
        /// its own map and overrides GetPropertyMap to return that one instead.
        /// </summary>
        public static readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());

        public readonly ITextRenderer TextRenderer;
        /// <summary>
        /// Created in the constructor and never replaced; the WatermarkColor property writes into
        /// its Color rather than swapping the model.
        /// </summary>
        public readonly ColorModel WatermarkColor;

        public override PropertyMap GetPropertyMap()
        {
            return PropertyMap;
        }

        /// <summary>
        /// Adds this class's entries first and then chains to SceneObject's, so a subclass calling
        /// this gets the whole chain in one map.
        /// </summary>
        protected static PropertyMap RegisterProperties(PropertyMap map)
        {
            // Spacing and SpacingF both write LetterSpacing; the int getter truncates, so a
            // spacing of 2.7 reads back as 2 here but as 2.7 through SpacingF.
            map.Register<AbstractTextRendererSceneObject, int>(
                "Spacing",
                (o, v) => o.TextRenderer.LetterSpacing = v,
                o => (int) o.TextRenderer.LetterSpacing,
                0);

            map.Register<AbstractTextRendererSceneObject, float>(
                "SpacingF",
                (o, v) => o.TextRenderer.LetterSpacing = v,
                o => o.TextRenderer.LetterSpacing,
                0);

            map.Register<AbstractTextRendererSceneObject, bool>(
                "UseKerning",
                (o, v) => o.TextRenderer.UseKerning = v,
                o => o.TextRenderer.UseKerning,
                false);

            map.Register<AbstractTextRendererSceneObject, bool>(
                "UseAdvance",
                (o, v) => o.TextRenderer.UseAdvance = v,
                o => o.TextRenderer.UseAdvance,
                false);

            map.Register<AbstractTextRendererSceneObject, StretchMode>(
                "DimensionSource",
                (o, v) => o.TextRenderer.StretchMode = v,
                o => o.TextRenderer.StretchMode,
                default(StretchMode));

            map.Register<AbstractTextRendererSceneObject, StretchDirection>(
                "DimensionSourceScale",
                (o, v) => o.TextRenderer.StretchDirection = v,
                o => o.TextRenderer.StretchDirection,
                default(StretchDirection));

            // Integer aliases of the two enum properties above; the cast is unchecked, so any int
            // is stored as the enum value, and reads return the underlying number.
            map.Register<AbstractTextRendererSceneObject, int>(
                "DimensionSource2",
                (o, v) => o.TextRenderer.StretchMode = (StretchMode) v,
                o => (int) o.TextRenderer.StretchMode,
                0);

            map.Register<AbstractTextRendererSceneObject, int>(
                "DimensionSourceScale2",
                (o, v) => o.TextRenderer.StretchDirection = (StretchDirection) v,
                o => (int) o.TextRenderer.StretchDirection,
                0);

            map.Register<AbstractTextRendererSceneObject, HAlignment>(
                "HAlignment",
                (o, v) => o.TextRenderer.HorizontalAlignment = v,
                o => o.TextRenderer.HorizontalAlignment,
                default(HAlignment));

            map.Register<AbstractTextRendererSceneObject, VAlignment>(
                "VAlignment",
                (o, v) => o.TextRenderer.VerticalAlignment = v,
                o => o.TextRenderer.VerticalAlignment,
                default(VAlignment));

            // The alignments use the same integer-alias scheme, casting in both directions.
            map.Register<AbstractTextRendererSceneObject, int>(
                "HAlignment2",
                (o, v) => o.TextRenderer.HorizontalAlignment = (HAlignment) v,
                o => (int) o.TextRenderer.HorizontalAlignment,
                0);

            map.Register<AbstractTextRendererSceneObject, int>(
                "VAlignment2",
                (o, v) => o.TextRenderer.VerticalAlignment = (VAlignment) v,
                o => (int) o.TextRenderer.VerticalAlignment,
                0);

            map.Register<AbstractTextRendererSceneObject, string>(
                "Text",
                (o, v) => o.TextRenderer.Text = v,
                o => o.TextRenderer.Text,
                null);

            map.Register<AbstractTextRendererSceneObject, int>(
                "MaxTextLength",
                (o, v) => o.TextRenderer.MaxLength = v,
                o => o.TextRenderer.MaxLength,
                0);

            map.Register<AbstractTextRendererSceneObject, int>(
                "Num",
                (o, v) => o.TextRenderer.Number = v,
                o => o.TextRenderer.Number,
                0);

            // Unlike most entries, the fallback here is a format string with one placeholder
            // rather than a zero or null.
            map.Register<AbstractTextRendererSceneObject, string>(
                "Format",
                (o, v) => o.TextRenderer.Format = v,
                o => o.TextRenderer.Format,
                "{0}");

            // Reads and writes the color model, not the renderer; DrawSelf uses the world color
            // the model computes.
            map.Register<AbstractTextRendererSceneObject, Color>(
                "WatermarkColor",
                (o, v) => o.WatermarkColor.Color = v,
                o => o.WatermarkColor.Color,
                Color.White);

            map.Register<AbstractTextRendererSceneObject, string>(
                "Watermark",
                (o, v) => o.TextRenderer.Watermark = v,
                o => o.TextRenderer.Watermark,
                null);

            return SceneObject.RegisterProperties(map);
        }

        public string Text
        {
            get => TextRenderer.Text;
            set => TextRenderer.Text = value;
        }

        /// <summary>
        /// The renderer comes from the caller and is kept for the object's lifetime; the watermark
        /// color model is created and owned here.
        /// </summary>
        public AbstractTextRendererSceneObject(Game game, ITextRenderer renderer)
            : base(game)
        {
            WatermarkColor = new ColorModel();

            TextRenderer = renderer;
        }

        public override void Update(GameTime time, TransformModel transformModel,
            ColorCorrectionModel colorCorrectionModel, AbstractModel[] customModels)
        {
            // The base update runs first, then the watermark color's world parameters are derived
            // from the same transform model.
            base.Update(time, transformModel, colorCorrectionModel, customModels);

            WatermarkColor.CalculateWorldParams(transformModel);
        }

        protected override void DrawSelf(RenderContext renderContext)
        {
            // Resized on every draw, so a change to the bounding rectangle shows on the next
            // frame.
            TextRenderer.Size = BoundingRect.Size();
            // In watermark mode the separate watermark world color replaces the transform's world
            // color; position, origin and transform always come from the world transform.
            TextRenderer.Draw(TransformModel.WorldTransform.Position, TransformModel.WorldTransform.Origin,
                TransformModel.WorldTransform.Transform,
                TextRenderer.IsWaterMarked ? WatermarkColor.worldColor : TransformModel.WorldColor,
                renderContext.QuadBatch);
        }
    }
}
