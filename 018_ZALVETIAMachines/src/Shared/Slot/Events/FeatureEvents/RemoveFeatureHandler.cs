namespace ZALVETIA.Machines.Shared.Slot.Events.FeatureEvents
{
    /// <summary>A component has handled the feature.</summary>
    public class RemoveFeatureHandler
    {
        public RemoveFeatureHandler(string featureId)
        {
            FeatureId = featureId;
        }

        public string FeatureId { get; }
    }
}
