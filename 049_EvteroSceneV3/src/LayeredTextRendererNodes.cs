/*
 * Exposes text renderers with extra sub-layers as scene nodes whose layer settings can be set by
 * name. Both classes follow the same pattern. The constructor gives the base node a layered
 * renderer and builds a SubLayersModel from that renderer's sub-layer position and color arrays. A
 * static PropertyMap routes named properties to that model. Each Update or CalculateModels
 * recomputes the model's world parameters from the node transforms, and Update also passes the
 * active layer count to the renderer as its visible layer count.
 */
using Evtero.Components;
using Evtero.Glyph;
using Evtero.Models;
using Evtero.Renderers;
using Evtero.Text;

namespace Evtero.Scene.V3
{
    /// <summary>
    /// Block-text variant. Its constructor needs a tokenizer, a markup creator and a glyph map
    /// source for the TextBlockRenderer2 it creates.
    /// </summary>
    public class LayeredTextBlockRendererNode : TextBlockRendererNode
    {
        /// <summary>
        /// Hides the base map with one that also holds the layer properties. GetPropertyMap returns
        /// it, so lookups made through an instance see both sets.
        /// </summary>
        public static new readonly PropertyMap PropertyMap;

        static LayeredTextBlockRendererNode()
        {
            PropertyMap = RegisterProperties(new PropertyMap());
        }

        /// <summary>
        /// Adds the layer entries first, then passes the same map to the base registration, so the
        /// returned map holds the base properties too. Indexes stop at 2, so only layers 0, 1 and 2
        /// can be set by name.
        /// </summary>
        protected static new PropertyMap RegisterProperties(PropertyMap map)
        {
            // Writes go through the ActiveLayersCount property while reads return the activeLayers
            // field. The trailing 0 is the default.
            map.Register<LayeredTextBlockRendererNode, int>(
        "ActiveLayersCount",
        (o, v) => o.SubLayersModel.ActiveLayersCount = v,
        o => o.SubLayersModel.activeLayers,
        0);

            map.Register<LayeredTextBlockRendererNode, Vector2D>(
                "PositionLayer0",
                (o, v) => o.SubLayersModel.SetPosition(0, v),
                o => o.SubLayersModel.GetPosition(0)
                );

            map.Register<LayeredTextBlockRendererNode, Color>(
                "ColorLayer0",
                (o, v) => o.SubLayersModel.SetColor(0, v),
                o => o.SubLayersModel.GetColor(0)
                );

            map.Register<LayeredTextBlockRendererNode, Vector2D>(
                "PositionLayer1",
                (o, v) => o.SubLayersModel.SetPosition(1, v),
                o => o.SubLayersModel.GetPosition(1)
            );

            map.Register<LayeredTextBlockRendererNode, Color>(
                "ColorLayer1", 
                (o, v) => o.SubLayersModel.SetColor(1,v), 
                o => o.SubLayersModel.GetColor(1)
                );

            map.Register<LayeredTextBlockRendererNode, Vector2D>(
                "PositionLayer2",
                (o, v) => o.SubLayersModel.SetPosition(2, v),
                o => o.SubLayersModel.GetPosition(2)
                );

            map.Register<LayeredTextBlockRendererNode, Color>(
                "ColorLayer2",
                (o, v) => o.SubLayersModel.SetColor(2, v),
                o => o.SubLayersModel.GetColor(2)
                );

            return TextBlockRendererNode.RegisterProperties(map);
        }

        public override PropertyMap GetPropertyMap()
        {
            return PropertyMap;
        }

        public readonly SubLayersModel SubLayersModel;

        public LayeredTextBlockRendererNode(Game game, AbstractTokenizer tokenizer, AbstractMarkupCreator markupCreator, IGlyphMapSource glyphMapSource)
            : base(game, new TextBlockRenderer2(tokenizer, markupCreator), glyphMapSource)
        {
            // Built once the base constructor has stored the renderer, from that renderer's
            // SubLayerPositions and SubLayerColors.
            SubLayersModel = new SubLayersModel(TextBlockRenderer2.SubLayerPositions, TextBlockRenderer2.SubLayerColors);
        }

        public TextBlockRenderer2 TextBlockRenderer2
        {
            // The constructor hands the base a TextBlockRenderer2, which is what this cast
            // expects. Any other TextRenderer type would throw InvalidCastException here.
            get { return (TextBlockRenderer2)(object)TextRenderer; }
        }

        public override void Update(GameTime time, TransformModel transformModel, AbstractModel[] customModels)
        {
            base.Update(time, transformModel, customModels);
            // Runs after base.Update, so it works from the TransformModel the base step leaves.
            // With no ParentTransformModel, the transform passed in serves as the parent.
            SubLayersModel.CalculateWorldParams(TransformModel, ParentTransformModel ?? transformModel);
            // Copied on every Update, so a new ActiveLayersCount reaches the renderer only at the
            // next Update, not when it is set.
            TextBlockRenderer2.VisibleLayers = SubLayersModel.activeLayers;
        }

        public override void CalculateModels(TransformModel transformModel, AbstractModel[] customModels)
        {
            base.CalculateModels(transformModel, customModels);
            // Same recomputation as in Update, but VisibleLayers is left untouched.
            SubLayersModel.CalculateWorldParams(TransformModel, ParentTransformModel ?? transformModel);
        }

    }

    /// <summary>
    /// Single-line variant with the same layer properties. It builds its own TextLineRenderer2 and
    /// needs only the game.
    /// </summary>
    public class LayeredTextRendererNode : TextRendererNode
    {
        public static new readonly PropertyMap PropertyMap;

        static LayeredTextRendererNode()
        {
            PropertyMap = RegisterProperties(new PropertyMap());
        }

        /// <summary>
        /// Same layout as the block variant: layer entries first, then TextRendererNode's entries,
        /// all on one shared map.
        /// </summary>
        protected static new PropertyMap RegisterProperties(PropertyMap map)
        {
            map.Register<LayeredTextRendererNode, int>(
        "ActiveLayersCount",
        (o, v) => o.SubLayersModel.ActiveLayersCount = v,
        o => o.SubLayersModel.activeLayers,
        0);

            map.Register<LayeredTextRendererNode, Vector2D>(
                "PositionLayer0",
                (o, v) => o.SubLayersModel.SetPosition(0, v),
                o => o.SubLayersModel.GetPosition(0)
                );

            map.Register<LayeredTextRendererNode, Color>(
                "ColorLayer0",
                (o, v) => o.SubLayersModel.SetColor(0, v),
                o => o.SubLayersModel.GetColor(0)
                );

            map.Register<LayeredTextRendererNode, Vector2D>(
                "PositionLayer1",
                (o, v) => o.SubLayersModel.SetPosition(1, v),
                o => o.SubLayersModel.GetPosition(1)
            );

            map.Register<LayeredTextRendererNode, Color>(
                "ColorLayer1",
                (o, v) => o.SubLayersModel.SetColor(1, v),
                o => o.SubLayersModel.GetColor(1)
                );

            map.Register<LayeredTextRendererNode, Vector2D>(
                "PositionLayer2",
                (o, v) => o.SubLayersModel.SetPosition(2, v),
                o => o.SubLayersModel.GetPosition(2)
                );

            map.Register<LayeredTextRendererNode, Color>(
                "ColorLayer2",
                (o, v) => o.SubLayersModel.SetColor(2, v),
                o => o.SubLayersModel.GetColor(2)
                );

            return TextRendererNode.RegisterProperties(map);
        }

        public override PropertyMap GetPropertyMap()
        {
            return PropertyMap;
        }

        public readonly SubLayersModel SubLayersModel;

        public LayeredTextRendererNode(Game game) : base(game, new TextLineRenderer2())
        {
            SubLayersModel = new SubLayersModel(TextLineRenderer2.SubLayerPositions, TextLineRenderer2.SubLayerColors);
        }

        public TextLineRenderer2 TextLineRenderer2
        {
            // The cast holds because the constructor passes a TextLineRenderer2 to the base.
            get { return (TextLineRenderer2)(object)TextRenderer; }
        }

        public override void Update(GameTime time, TransformModel transformModel, AbstractModel[] customModels)
        {
            base.Update(time, transformModel, customModels);
            SubLayersModel.CalculateWorldParams(TransformModel, ParentTransformModel ?? transformModel);
            // As in the block variant, the renderer learns the layer count only here, not in
            // CalculateModels.
            TextLineRenderer2.VisibleLayers = SubLayersModel.activeLayers;
        }

        public override void CalculateModels(TransformModel transformModel, AbstractModel[] customModels)
        {
            base.CalculateModels(transformModel, customModels);
            SubLayersModel.CalculateWorldParams(TransformModel, ParentTransformModel ?? transformModel);
        }
    }
}
