namespace ZALVETIA.Machines.Shared.Slot.FirstOpen.Dto
{
    /// <summary>
    /// A start answer's first-time feature: whether the player opens the machine for the first
    /// time.
    /// </summary>
    public class FirstTimeUserExperienceFeature
    {
        public bool FirstTime { get; set; }
    }

    /// <summary>
    /// A start answer that carries the first-time feature.
    /// </summary>
    public interface IFirstTimeUserExperienceFeatureResponse
    {
        FirstTimeUserExperienceFeature FirstTimeUserExperienceFeature { get; }
    }
}
