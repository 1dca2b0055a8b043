/*
 * Declares one Visit overload for each benefit icon state type. Each state's Accept calls
 * visitor.Visit(this), so overload resolution on its own static type picks the matching method. A
 * new state type therefore needs a new overload here and in every visitor implementation.
 */
namespace ZALVETIA.Common.Model.BenefitIcons.IconStateModels
{
    /// <summary>
    /// Shows each kind of benefit icon state (one overload a kind).
    /// </summary>
    public interface IBenefitIconsStateVisitor
    {
        void Visit(CollectiblesBenefitIconState state);

        void Visit(CraftingBenefitIconState state);

        void Visit(HpBenefitIconState state);

        void Visit(MgapBenefitIconState state);

        void Visit(DralevoBenefitIconState state);

        void Visit(TicketBenefitIconState state);

        void Visit(BoostBenefitIconState state);

        void Visit(BoostDurationBenefitIconState state);

        void Visit(ExtraPicksBenefitIconState state);

        void Visit(SkipMIssionCardBenefitIconState state);

        void Visit(StampCardBenefitIconState state);

        void Visit(BarBenefitIconState state);

        void Visit(ExtraWheelsBenefitIconState state);
    }
}
