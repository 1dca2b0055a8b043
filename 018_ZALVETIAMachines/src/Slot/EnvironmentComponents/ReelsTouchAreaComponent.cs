using ContentSystem.Scenes;
using Evtero;
using Evtero.Scene.V2ToV3Migration;
using ReelsEngine.V2ToV3Migration;
using ZALVETIA.Machines.Shared.Slot.CheatArea.AreaHolder;
using ZALVETIA.Machines.Slot.CheatArea;

namespace ZALVETIA.Machines.Slot.EnvironmentComponents
{
    /// <summary>
    /// Puts the cheat area over the reels (in the icons holder of the slot scene) and into the environment,
    /// where the game reads the cheat chosen for the next spin.
    /// </summary>
    public class ReelsTouchAreaComponent : EnvironmentComponent, ITouchAreaProvider
    {
        public AbstractCheatArea TouchArea { get; private set; }

        /// <summary>The id of the node the cheat area is put in.</summary>
        protected virtual string CheatAreaPlaceholderTemplate =>
            string.Format(MachineEnvironment.SlotParams.ResourceConvention.IconsHolderName, 0);

        public override void ProcessEnvironment()
        {
            base.ProcessEnvironment();
            var cheatArea = CreateCheatArea(MachineEnvironment);
            var holder = MachineEnvironment.SlotScene.FindById(CheatAreaPlaceholderTemplate);
            if (MachineEnvironment.SlotParams.SceneVersion == SceneVersion.V2)
            {
                holder.AddChild(cheatArea);
            }
            else
            {
                holder.AddChild(new Node2SceneObject(cheatArea.Game, cheatArea));
            }
            MachineEnvironment.CheatArea = cheatArea;
            TouchArea = cheatArea;
        }

        /// <summary>An area as wide as the reels (one symbol each) and as high as the slot.</summary>
        protected virtual AbstractCheatArea CreateCheatArea(MachineEnvironment environment)
        {
            var config = environment.ReelConfig;
            var reelSize = new Size((int)config.SymbolSize.X, (int)config.SlotSize.Y);
            return new CheatArea.CheatArea(environment.Game, reelSize, config.ReelCount, environment.EventAggregator);
        }
    }
}
