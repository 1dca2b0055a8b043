/*
 * Builds an icon layer once the game scene has loaded. It finds the holder by name, falling back
 * to the scene itself, and looks for the slot start node inside it. It then makes a V3 node or a
 * V2 scene object at that node's position, adds it to the holder and hands it to the environment.
 * AnimRenderObjectComponent reuses all of this. It changes only the holder's name and the
 * environment property the layer is stored in.
 */
using ContentSystem.Scenes;
using Evtero.Components;
using Evtero.Scene.V2;
using Evtero.Scene.V3;
using ReelsEngine.ReelsSceneObjects;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.EnvironmentComponents
{
    /// <summary>
    /// The layer the reels draw their static icons on: made in the scene's icons holder, at its slot start node, of
    /// the scene's version, and handed to the environment.
    /// </summary>
    public class IconRenderObjectComponent : EnvironmentComponent
    {
        protected IReelsIconsObject RenderObject { get; private set; }

        protected virtual string HolderName => MachineEnvironment.SlotParams.ResourceConvention.IconsHolderName;

        public override void OnGameSceneLoaded(GameComponent scene)
        {
            base.OnGameSceneLoaded(scene);
            // A scene without the named holder gets the layer at its root.
            var holder = scene.BfSearch<GameComponent>(HolderName) ?? scene;
            // If no start node is found, or it is not of the scene version's type, the pattern
            // checks below fail and the layer keeps its default position.
            var start = holder.BfSearch<GameComponent>(SlotCommon.DefaultGraphicsSlotParams.SlotStartName);
            RenderObject = CreateRenderObject(holder, start);
            SetRenderObject(RenderObject);
        }

        protected virtual void SetRenderObject(IReelsIconsObject renderObject)
        {
            MachineEnvironment.IconRenderObject = renderObject;
        }

        private IReelsIconsObject CreateRenderObject(GameComponent holder, GameComponent start)
        {
            // Only V3 makes an IconsNode; any other version falls through to a V2 scene object.
            if (MachineEnvironment.SlotParams.SceneVersion == SceneVersion.V3)
            {
                var node = new IconsNode(MachineEnvironment.Game);
                if (start is AbstractNode startNode)
                {
                    node.TransformModel.Position = startNode.TransformModel.Position;
                }
                holder.AddChild(node);
                return node;
            }

            var sceneObject = new IconsSceneObject(MachineEnvironment.Game);
            if (start is SceneObject startObject)
            {
                sceneObject.TransformModel.Position = startObject.TransformModel.Position;
            }
            holder.AddChild(sceneObject);
            return sceneObject;
        }
    }

    /// <summary>The layer the reels draw their animated (winning) icons on, in the scene's animated icons holder.</summary>
    public class AnimRenderObjectComponent : IconRenderObjectComponent
    {
        protected override string HolderName => MachineEnvironment.SlotParams.ResourceConvention.AnimIconHolderName;

        /// <summary>
        /// Overriding this means the static layer's property, IconRenderObject, is not set by this
        /// component.
        /// </summary>
        protected override void SetRenderObject(IReelsIconsObject renderObject)
        {
            MachineEnvironment.AnimIconRenderObject = renderObject;
        }
    }
}
