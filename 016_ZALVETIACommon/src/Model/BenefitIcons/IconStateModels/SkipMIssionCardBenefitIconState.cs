/*
 * Icon state holding a skip card count; Accept passes itself to the visitor's matching Visit
 * overload.
 */
namespace ZALVETIA.Common.Model.BenefitIcons.IconStateModels
{
    public class SkipMIssionCardBenefitIconState : BenefitIconStateBase
    {
        public int SkipCardAmount { get; set; }

        public override void Accept(IBenefitIconsStateVisitor visitor)
        {
            visitor.Visit(this);
        }
    }
}
