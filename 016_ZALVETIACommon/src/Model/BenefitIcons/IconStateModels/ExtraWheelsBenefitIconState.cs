/*
 * Icon state holding a picks count; Accept passes itself to the visitor's matching Visit overload.
 */
namespace ZALVETIA.Common.Model.BenefitIcons.IconStateModels
{
    public class ExtraWheelsBenefitIconState : BenefitIconStateBase
    {
        public int PicksAmount { get; set; }

        public override void Accept(IBenefitIconsStateVisitor visitor)
        {
            visitor.Visit(this);
        }
    }
}
