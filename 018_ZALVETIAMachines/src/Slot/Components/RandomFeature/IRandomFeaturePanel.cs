namespace ZALVETIA.Machines.Slot.Components.RandomFeature
{
    /// <summary>The panel that shows the random features of a slot and moves to the one the server gives.</summary>
    public interface IRandomFeaturePanel<TFeatureItem> where TFeatureItem : IRandomFeatureItem
    {
    }
}
