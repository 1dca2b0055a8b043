using Evtero.Actions.Interval;
using Evtero.Components;

namespace ZALVETIA.Machines.Slot.Components.RandomFeature.Holder
{
    /// <summary>One item of the random feature panel: the scene object that shows a feature.</summary>
    public interface IRandomFeatureHolder<TFeatureItem> where TFeatureItem : IRandomFeatureItem
    {
        /// <summary>The feature shown; none for an empty item.</summary>
        TFeatureItem Feature { get; }

        GameComponent SceneObject { get; }

        /// <summary>Shows the feature at once.</summary>
        void ChangeFeature(TFeatureItem feature);

        /// <summary>Shows the feature; the action ends when the scene object has played its state.</summary>
        AbstractIntervalAction ChangeFeatureAndWait(TFeatureItem feature);
    }
}
