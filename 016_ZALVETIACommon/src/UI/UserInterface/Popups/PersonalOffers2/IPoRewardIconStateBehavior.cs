/*
 * Shows a reward icon in a given benefit state, or returns it to its default state.
 */
using ZALVETIA.Common.Model.BenefitIcons.IconStateModels;

namespace ZALVETIA.Common.UI.UserInterface.Popups.PersonalOffers2
{
    public interface IPoRewardIconStateBehavior
    {
        void ShowBenefitState(IBenefitIconState benefitState);
        void ShowDefaultState();
    }
}
