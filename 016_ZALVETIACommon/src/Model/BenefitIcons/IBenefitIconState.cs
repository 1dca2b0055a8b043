namespace ZALVETIA.Common.Model.BenefitIcons
{
    /// <summary>
    /// The state of a benefit's icon, as offers list their benefits.
    /// </summary>
    public interface IBenefitIconState
    {
    }
}
