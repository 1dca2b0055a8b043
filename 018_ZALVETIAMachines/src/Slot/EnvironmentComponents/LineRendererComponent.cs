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
            var holder = scene.BfSearch<GameComponent>(MachineEnvironment.SlotParams.ResourceConvention.AnimIconHolderName) ?? scene;
            holder.AddChild(lines);
            MachineEnvironment.LineRenderObject = lines;
        }
    }
}
