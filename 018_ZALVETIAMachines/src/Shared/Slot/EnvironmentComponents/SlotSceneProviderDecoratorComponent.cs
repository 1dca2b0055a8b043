using Evtero.Components;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Scene;

namespace ZALVETIA.Machines.Shared.Slot.EnvironmentComponents
{
    /// <summary>Passes the slot's scene and sounds scene on as ISlotSceneProvider.</summary>
    public class SlotSceneProviderDecoratorComponent : SlotComponent, ISlotSceneProvider
    {
        public GameComponent SlotScene => MachineEnvironment.SlotScene;

        public GameComponent SoundScene => MachineEnvironment.SoundsScene;
    }
}
