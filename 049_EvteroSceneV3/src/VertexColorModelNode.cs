/*
 * Places this node's VertexColorModel into the custom-model slot passed down to its children
 * during Update. Its "TextureFunction" property is stored as an int and cast to TextureFunction,
 * with a default of 1. The rest of the update runs through RenderStatesNode with the modified
 * array.
 */
using Evtero.Components;
using Evtero.Graphics;
using Evtero.Models;

namespace Evtero.Scene.V3
{
    public class VertexColorModelNode : RenderStatesNode
    {
        public static readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());

        public readonly VertexColorModel VertexColorModel;

        public override PropertyMap GetPropertyMap()
        {
            return PropertyMap;
        }

        protected static new PropertyMap RegisterProperties(PropertyMap map)
        {
            map.Register<VertexColorModelNode, int>("TextureFunction", (o, v) => o.VertexColorModel.TextureFunction = (TextureFunction) v, o => (int) o.VertexColorModel.TextureFunction, 1);
            return AbstractNode.RegisterProperties(map);
        }
        
        public VertexColorModelNode(Game game, int capacity = 0) : base(game, capacity)
        {
            VertexColorModel = new VertexColorModel();

        }

        public override void Update(GameTime time, TransformModel transformModel, AbstractModel[] customModels)
        {
            _customModels.CopyFrom(customModels);
            // The slot is replaced in _customModels, not in the customModels array received from
            // the caller.
            _customModels[VertexColorModel.IntType] = VertexColorModel;
            base.Update(time, transformModel, _customModels);
        }
    }
}
