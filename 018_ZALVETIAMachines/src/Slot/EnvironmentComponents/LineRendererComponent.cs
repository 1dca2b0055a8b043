using Evtero.Components;
using ReelsEngine.ReelsSceneObjects;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.EnvironmentComponents
{
    /// <summary>The layer the win lines are drawn on, over the scene's animated icons, handed to the environment.</summary>
    public class LineRendererComponent : EnvironmentComponent
    {
        public override void OnGameSceneLoaded(GameComponent scene)
        {
            base.OnGameSceneLoaded(scene);
            var lines = new LinesSceneObject(MachineEnvironment.Game);
            var holder = scene.BfSearch<GameComponent>(HolderName) ?? scene;
            if (holder is Evtero.Scene.V3.ContainerNode node)
            {
                // A V3 scene holds the lines' layer in the adapter.
                node.AddChild(new Evtero.Scene.V2ToV3Migration.Node2SceneObject(MachineEnvironment.Game, lines));
            }
            else
            {
                holder.AddChild(lines);
            }
            MachineEnvironment.LineRenderObject = lines;
        }

        /// <summary>The scene's node the lines' layer goes into: the animated icons' holder.</summary>
        protected virtual string HolderName => MachineEnvironment.SlotParams.ResourceConvention.AnimIconHolderName;
    }
}
