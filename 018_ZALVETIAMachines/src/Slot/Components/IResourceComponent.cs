namespace ZALVETIA.Machines.Slot.Components
{
    /// <summary>A component holding resources that the game releases and takes back as the slot is left and entered.</summary>
    public interface IResourceComponent
    {
        void InitializeResources();

        void DeinitializeResources();
    }
}
