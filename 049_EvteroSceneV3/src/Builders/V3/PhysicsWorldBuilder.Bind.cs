namespace Evtero.Scene.V3.Builders.V3
{
    using Evtero.Components;
    using Evtero.Physics.Dynamics;
    using Evtero.Resource.Scene.V3;
    using Evtero.Scene.V3.Physics;

    public sealed partial class PhysicsWorldBuilder
    {
        /// <summary>
        /// The scene builder's physics hook: the worlds are those of the world nodes that
        /// WorldBindingIndices names, the bodies and joints are built into them, and each body goes
        /// to its body node with its world's scale. A scene without physics data is left alone.
        /// </summary>
        public static void Bind(GameComponent[] nodes, PhysicsWorldResource resource)
        {
            if (resource == null || resource.WorldBindingIndices == null || resource.WorldBindingIndices.Length == 0)
            {
                return;
            }

            var worldNodes = new PhysicsWorldNode[resource.WorldBindingIndices.Length];
            var worlds = new World[worldNodes.Length];
            for (int i = 0; i < worldNodes.Length; i++)
            {
                worldNodes[i] = (PhysicsWorldNode)nodes[resource.WorldBindingIndices[i]];
                worlds[i] = worldNodes[i].WorldComponent.World;
            }

            PhysicsWorldBuilderResult result = new PhysicsWorldBuilder().BuildPhysicsWorld(worlds, resource);

            for (int i = 0; i < resource.BodyBindingIndices.Length; i++)
            {
                var binding = resource.BodyBindingResources[resource.BodyBindingIndices[i]];
                if (nodes[binding.BodyNodeIndex] is PhysicsBodyNode bodyNode)
                {
                    bodyNode.BodyComponent.Body = result.Bodies[i];
                    bodyNode.BodyComponent.WorldScale = worldNodes[binding.WorldIndex].WorldComponent.WorldScale;
                }
            }
        }
    }
}
