namespace ZALVETIA.Common.UI.UserInterface.Bar.Benefit
{
    /// <summary>
    /// The bar points (crowns) a reward gives, and where the user's bar round stands.
    /// </summary>
    public class BarBenefitStatus
    {
        public int Amount { get; set; }

        /// <summary>
        /// The user finished the bar's round: the points count towards the next one.
        /// </summary>
        public bool RoundComplete { get; set; }

        /// <summary>
        /// The multiplier the next milestone gives.
        /// </summary>
        public double NextMilestoneMultiplier { get; set; }
    }
}
