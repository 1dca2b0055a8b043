/*
 * Wraps a blend-transform component in a container node and exposes its Amount as a float property
 * named "Amount". The constructor makes the node's own transform model the component's first bone.
 */
using Evtero.Scene.Components;

using Evtero.Components;

namespace Evtero.Scene.V3
{
    public class BlendTransformNode : ContainerNode
    {
        public readonly BlendTransformComponent BlendTransform;

        public override PropertyMap GetPropertyMap()
        {
            return PropertyMap;
        }

        /// <summary>
        /// Adds Amount and then chains directly to AbstractNode's registrations, so the static map
        /// holds this node's property plus the AbstractNode ones.
        /// </summary>
        protected static new PropertyMap RegisterProperties(PropertyMap map)
        {
            map.Register<BlendTransformNode, float>(
                "Amount",
                (o, v) => { o.BlendTransform.Amount = v; },
                o => o.BlendTransform.Amount);

            return AbstractNode.RegisterProperties(map);
        }

        public BlendTransformNode(Game game, int capacity = 0)
            : base(game, capacity)
        {
            BlendTransform = new BlendTransformComponent();
            BlendTransform.Bone1 = TransformModel;
        }

        public static readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());
    }
}
