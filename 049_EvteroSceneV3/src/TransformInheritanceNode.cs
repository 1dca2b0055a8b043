/*
 * Container whose own transform model is a TransformInheritanceModel. Its "InheritanceFlags"
 * property, stored as an int and cast to TransformInheritance, controls how that model resolves
 * against its parent. CalculateModels resolves the model, then hands it, rather than the incoming
 * transform, to every child.
 */
using Evtero.Components;
using Evtero.Models;

namespace Evtero.Scene.V3
{
    public class TransformInheritanceNode : ContainerNode
    {
        public static readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());

        public readonly TransformInheritanceModel TransformInheritanceModel;

        public override PropertyMap GetPropertyMap()
        {
            return PropertyMap;
        }

        protected static new PropertyMap RegisterProperties(PropertyMap map)
        {
            map.Register<TransformInheritanceNode, int>("InheritanceFlags", (o, v) => o.TransformInheritanceModel.Flags = (TransformInheritance) v, o => (int) o.TransformInheritanceModel.Flags, 0);
            return AbstractNode.RegisterProperties(map);
        }
        
        public TransformInheritanceNode(Game game, int capacity = 0) : base(game, new TransformInheritanceModel(), capacity)
        {
            // TransformModel is the instance passed to base above, so this cast always succeeds.
            TransformInheritanceModel = (TransformInheritanceModel) TransformModel;
        }

        public override void CalculateModels(TransformModel transformModel, AbstractModel[] customModels)
        {
            // An assigned ParentTransformModel takes precedence over the transform passed in.
            TransformInheritanceModel.CalculateWorldParams(ParentTransformModel ?? transformModel);
            var children = Children;
            // The child count is read once before the loop. This pass walks the children itself
            // instead of calling base.CalculateModels.
            int j = children.Count;
            for (int i = 0; i < j; i++)
                children[i].CalculateModels(TransformModel, customModels);
        }
    }
}
