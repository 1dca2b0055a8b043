namespace ZALVETIA.Common.UI.UserInterface.Bar.Model
{
    /// <summary>
    /// A milestone of the bar as the bar screen shows it: whether it is completed, active or
    /// still to come.
    /// </summary>
    public class BarMilestoneVo
    {
        public BarMilestoneState State { get; set; }
    }
}
