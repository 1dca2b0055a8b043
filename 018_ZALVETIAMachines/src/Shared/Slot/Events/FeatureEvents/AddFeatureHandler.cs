namespace ZALVETIA.Machines.Shared.Slot.Events.FeatureEvents
{
    /// <summary>A component will handle the feature: the game waits in its Feature state until it is done.</summary>
    public class AddFeatureHandler
    {
        public AddFeatureHandler(string featureId)
        {
            FeatureId = featureId;
        }

        public string FeatureId { get; }
    }
}
