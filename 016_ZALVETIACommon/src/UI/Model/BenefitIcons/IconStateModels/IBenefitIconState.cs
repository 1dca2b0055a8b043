namespace ZALVETIA.Common.UI.Model.BenefitIcons.IconStateModels
{
    /// <summary>
    /// The state of a benefit's icon, as offers list their benefits.
    /// </summary>
    public interface IBenefitIconState
    {
    }

    /// <summary>
    /// An express super bonus an offer gives.
    /// </summary>
    public class ExpressSuperBonusBenefitIconState : IBenefitIconState
    {
    }

    /// <summary>
    /// A pet accessory an offer gives.
    /// </summary>
    public class PetAccessoryBenefitIconState : IBenefitIconState
    {
    }
}
