using Evtero.Components;
using Evtero.Scene.V2;
using Evtero.Scene.V2ToV3Migration;
using Evtero.Scene.V3;

namespace Slots.Common.Utils
{
    /// <summary>Joins the two scene versions while machines move from the older one to the newer.</summary>
    public static class V3MigrationUtils
    {
        /// <summary>
        /// A node of the newer version to put nodes into where the placeholder is: the placeholder itself when it is
        /// a container node, else a container hosted in the older scene object.
        /// </summary>
        public static ContainerNode CreatePlaceholderBridge(this GameComponent placeholder)
        {
            if (placeholder is ContainerNode container)
            {
                return container;
            }

            var sceneObject = (SceneObject)placeholder;
            var bridge = new ContainerNode(sceneObject.Game);
            sceneObject.AddChild(new SceneObject2Node(sceneObject.Game, bridge));
            return bridge;
        }

        /// <summary>A scene object of the older version to put scene objects into where the newer node is, hosted in it.</summary>
        public static SceneObject CreatePlaceholderBridge(this ControlNode placeholder)
        {
            var bridge = new SceneObject(placeholder.Game);
            placeholder.AddChild(new Node2SceneObject(placeholder.Game, bridge));
            return bridge;
        }
    }
}
