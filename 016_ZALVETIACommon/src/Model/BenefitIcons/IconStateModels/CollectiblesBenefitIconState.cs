/*
 * Holds a chest's info for a tooltip visitor, which Accept routes to the collectibles overload.
 */
using ZALVETIA.Common.Model.Collectibles.Models;

namespace ZALVETIA.Common.Model.BenefitIcons.IconStateModels
{
    /// <summary>
    /// A collectibles chest the benefit gives.
    /// </summary>
    public class CollectiblesBenefitIconState : BenefitIconStateBase
    {
        public ChestBenefitInfo ChestInfo { get; set; }

        public override void Accept(IBenefitIconsStateVisitor visitor)
        {
            // The static type of this selects the collectibles overload.
            visitor.Visit(this);
        }
    }
}
