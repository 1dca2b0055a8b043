namespace ZALVETIA.Common.Model.BenefitIcons.IconStateModels
{
    /// <summary>
    /// The status level the benefit raises, with the share of reward it gives.
    /// </summary>
    public class DralevoBenefitIconState : BenefitIconStateBase
    {
        public int Level { get; set; }

        /// <summary>
        /// The reward's share as a fraction (0.25 for 25 %).
        /// </summary>
        public double RewardText { get; set; }

        public string Status { get; set; }

        public override void Accept(IBenefitIconsStateVisitor visitor)
        {
            visitor.Visit(this);
        }
    }
}
