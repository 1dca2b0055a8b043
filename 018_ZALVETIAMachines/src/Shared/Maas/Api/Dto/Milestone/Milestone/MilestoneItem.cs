namespace ZALVETIA.Machines.Shared.Maas.Api.Dto.Milestone.Milestone
{
    /// <summary>
    /// A milestone's state as the server sends it: the total it counted.
    /// </summary>
    public class MilestoneItem
    {
        public int Total { get; set; }
    }
}
