using System.Threading.Tasks;

namespace ZALVETIA.Machines.Slot.Components.RandomFeature
{
    /// <summary>Puts a triggered feature's icons on the reels.</summary>
    public interface IRandomFeatureIconSubstitutor<TFeatureItem> where TFeatureItem : IRandomFeatureItem
    {
        Task SubstituteAsync(RandomFeatureTriggerInfo<TFeatureItem> info);
    }

    /// <summary>For features that put no icons on the reels.</summary>
    public class NullRandomFeatureIconSubstitutor<TFeatureItem> : IRandomFeatureIconSubstitutor<TFeatureItem>
        where TFeatureItem : IRandomFeatureItem
    {
        public Task SubstituteAsync(RandomFeatureTriggerInfo<TFeatureItem> info)
        {
            return Task.CompletedTask;
        }
    }
}
