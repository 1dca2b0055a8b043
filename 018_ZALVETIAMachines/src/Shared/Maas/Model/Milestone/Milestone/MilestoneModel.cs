namespace ZALVETIA.Machines.Shared.Maas.Model.Milestone.Milestone
{
    /// <summary>
    /// A milestone's state: the total it counted.
    /// </summary>
    public class MilestoneModel
    {
        public int Total { get; set; }
    }
}
