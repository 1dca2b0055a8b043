namespace ZALVETIA.Common.Model.BenefitIcons.IconStateModels
{
    /// <summary>
    /// The state a benefit icon shows; a visitor (a tooltip) picks its overload for the state's type.
    /// </summary>
    public abstract class BenefitIconStateBase : IBenefitIconState
    {
        public abstract void Accept(IBenefitIconsStateVisitor visitor);
    }
}
