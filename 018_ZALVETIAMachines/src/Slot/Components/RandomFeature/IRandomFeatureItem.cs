namespace ZALVETIA.Machines.Slot.Components.RandomFeature
{
    /// <summary>A feature that a random feature panel can land on and start.</summary>
    public interface IRandomFeatureItem
    {
    }
}
