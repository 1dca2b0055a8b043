using Slots.Common.FeatureChecker;

namespace ZALVETIA.Common.Model.BenefitIcons.IconStateModels
{
    /// <summary>
    /// Extra picks (or keys) of the vault the benefit gives.
    /// </summary>
    public class ExtraPicksBenefitIconState : BenefitIconStateBase
    {
        /// <summary>
        /// Which vault feature the picks are for: extra picks or extra keys.
        /// </summary>
        public FeatureType VaultFeatureType { get; set; }

        public long PicksAmount { get; set; }

        public override void Accept(IBenefitIconsStateVisitor visitor)
        {
            visitor.Visit(this);
        }
    }
}
