using ZALVETIA.Common.Model.Crafting.Models;

namespace ZALVETIA.Common.Model.BenefitIcons.IconStateModels
{
    /// <summary>
    /// A crafting box the benefit gives.
    /// </summary>
    public class CraftingBenefitIconState : BenefitIconStateBase
    {
        public BoxBenefitInfo BoxInfo { get; set; }

        public override void Accept(IBenefitIconsStateVisitor visitor)
        {
            visitor.Visit(this);
        }
    }
}
