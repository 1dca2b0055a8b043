namespace ZALVETIA.Common.Model.BenefitIcons.IconStateModels
{
    /// <summary>
    /// Boost mode: the state has no data, its type picks the tooltip.
    /// </summary>
    public class BoostBenefitIconState : BenefitIconStateBase
    {
        public override void Accept(IBenefitIconsStateVisitor visitor)
        {
            visitor.Visit(this);
        }
    }
}
