using System.Collections.Generic;
using ZALVETIA.Machines.Slot.Components.CommonInterfaces;

namespace ZALVETIA.Machines.Slot.Components.RandomFeature
{
    /// <summary>Keeps the features of the random feature panel that the last response gave, in the panel's order.</summary>
    public class RandomFeatureStateController<TFeatureItem> : IStateController<TFeatureItem>
        where TFeatureItem : IRandomFeatureItem
    {
        public IList<TFeatureItem> CurrentSet { get; private set; } = new List<TFeatureItem>();

        public void Update(IList<TFeatureItem> items)
        {
            CurrentSet = new List<TFeatureItem>(items);
        }

        public void Reset()
        {
            CurrentSet = new List<TFeatureItem>();
        }
    }
}
