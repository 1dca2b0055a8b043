namespace ZALVETIA.Machines.Slot.Components.RandomFeature
{
    /// <summary>A feature that a spin triggered, with the cell (reel, line) that triggered it.</summary>
    public class RandomFeatureTriggerInfo<TFeatureItem> where TFeatureItem : IRandomFeatureItem
    {
        public RandomFeatureTriggerInfo(TFeatureItem feature, int reel, int line)
        {
            Feature = feature;
            Reel = reel;
            Line = line;
        }

        public TFeatureItem Feature { get; }

        public int Reel { get; }

        public int Line { get; }
    }
}
