using ZALVETIA.Common.Model.BenefitIcons.IconStateModels;

namespace ZALVETIA.Common.UI.Model.BenefitIcons.IconStateModels
{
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
