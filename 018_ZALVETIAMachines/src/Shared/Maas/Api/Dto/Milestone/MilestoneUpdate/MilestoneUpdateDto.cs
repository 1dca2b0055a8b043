namespace ZALVETIA.Machines.Shared.Maas.Api.Dto.Milestone.MilestoneUpdate
{
    /// <summary>
    /// How much a milestone moved in a route: the amount added and the total after it.
    /// </summary>
    public class MilestoneUpdateDto
    {
        public int Added { get; set; }

        public int Total { get; set; }
    }
}
