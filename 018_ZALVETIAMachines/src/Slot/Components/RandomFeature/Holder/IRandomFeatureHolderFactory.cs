using Evtero.Components;

namespace ZALVETIA.Machines.Slot.Components.RandomFeature.Holder
{
    /// <summary>Makes the holder of one scene object of the random feature panel.</summary>
    public interface IRandomFeatureHolderFactory<TFeatureItem> where TFeatureItem : IRandomFeatureItem
    {
        IRandomFeatureHolder<TFeatureItem> Create(GameComponent sceneObject, TFeatureItem item);
    }
}
