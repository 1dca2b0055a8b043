namespace ZALVETIA.Common.Model.BenefitIcons.IconStateModels
{
    /// <summary>
    /// The state of a benefit's icon, as offers list their benefits.
    /// </summary>
    public interface IBenefitIconState
    {
    }
}
