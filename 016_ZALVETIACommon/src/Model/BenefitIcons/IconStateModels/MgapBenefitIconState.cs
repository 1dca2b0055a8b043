/*
 * Icon state with no data of its own; Accept only passes itself to the visitor.
 */
namespace ZALVETIA.Common.Model.BenefitIcons.IconStateModels
{
    public class MgapBenefitIconState : BenefitIconStateBase
    {
        public override void Accept(IBenefitIconsStateVisitor visitor)
        {
            visitor.Visit(this);
        }
    }
}
