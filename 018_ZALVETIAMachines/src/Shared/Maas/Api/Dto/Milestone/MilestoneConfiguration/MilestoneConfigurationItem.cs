namespace ZALVETIA.Machines.Shared.Maas.Api.Dto.Milestone.MilestoneConfiguration
{
    /// <summary>
    /// One step of a milestone: the total that reaches it.
    /// </summary>
    public class MilestoneConfigurationItem
    {
        public int Target { get; set; }
    }
}
