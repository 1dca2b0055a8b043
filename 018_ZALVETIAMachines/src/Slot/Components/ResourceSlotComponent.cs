using ZALVETIA.Machines.Slot.EnvironmentComponents;

namespace ZALVETIA.Machines.Slot.Components
{
    /// <summary>
    /// The slot's icons as a resource that the game releases and takes back as the slot is left and entered: the
    /// given icon model component (the one the builder registers) frees its icons scene and loads it again, handing
    /// the new icon model to the environment.
    /// </summary>
    public class ResourceSlotComponent : SlotComponent, IResourceComponent
    {
        private readonly DefaultIconModelComponent _iconModelComponent;

        public ResourceSlotComponent(DefaultIconModelComponent iconModelComponent)
        {
            _iconModelComponent = iconModelComponent;
        }

        public void InitializeResources()
        {
            _iconModelComponent.ProcessEnvironment();
        }

        public void DeinitializeResources()
        {
            _iconModelComponent.ReleaseIcons();
        }
    }
}
