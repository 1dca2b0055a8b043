namespace ZALVETIA.Common.UI.UserInterface.Bar.Model
{
    /// <summary>
    /// State of milestone on the Bar.
    /// </summary>
    public enum BarMilestoneState
    {
        /// <summary>
        /// Completed is zero, the default state.
        /// </summary>
        Completed,
        Active,
        Upcoming
    }
}
