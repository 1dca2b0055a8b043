/*
 * Icon state holding an amount and a type; Accept passes itself to the visitor's matching Visit.
 */
namespace ZALVETIA.Common.Model.BenefitIcons.IconStateModels
{
    public class BarBenefitIconState : BenefitIconStateBase
    {
        public long Amount { get;set; }
        public string Type { get;set; }

        public override void Accept(IBenefitIconsStateVisitor visitor)
        {
            visitor.Visit(this);
        }
    }
}
