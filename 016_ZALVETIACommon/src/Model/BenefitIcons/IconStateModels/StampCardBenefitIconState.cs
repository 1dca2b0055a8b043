namespace ZALVETIA.Common.Model.BenefitIcons.IconStateModels
{
    /// <summary>
    /// A stamp card: the state has no data, its type picks the tooltip.
    /// </summary>
    public class StampCardBenefitIconState : BenefitIconStateBase
    {
        public override void Accept(IBenefitIconsStateVisitor visitor)
        {
            visitor.Visit(this);
        }
    }
}
