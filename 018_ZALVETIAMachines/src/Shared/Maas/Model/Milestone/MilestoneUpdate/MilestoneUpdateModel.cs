namespace ZALVETIA.Machines.Shared.Maas.Model.Milestone.MilestoneUpdate
{
    /// <summary>
    /// How much a milestone moved in a route and its total after it.
    /// </summary>
    public class MilestoneUpdateModel
    {
        public int Added { get; set; }

        public int Total { get; set; }
    }
}
