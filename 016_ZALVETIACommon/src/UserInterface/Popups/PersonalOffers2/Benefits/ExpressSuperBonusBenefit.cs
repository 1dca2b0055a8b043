/*
 * Carries express super bonus icon states keyed by int. The dictionary is stored as passed, so its
 * contents can change after construction.
 */
using System.Collections.Generic;
using ZALVETIA.Common.UI.Model.BenefitIcons.IconStateModels;

namespace ZALVETIA.Common.UserInterface.Popups.PersonalOffers2.Benefits
{
    public class ExpressSuperBonusBenefit : IOfferBenefit
    {
        public IDictionary<int, ExpressSuperBonusBenefitIconState> ExpressSuperBonusStates { get; }

        public ExpressSuperBonusBenefit(IDictionary<int, ExpressSuperBonusBenefitIconState> expressSuperBonusStates)
        {
            ExpressSuperBonusStates = expressSuperBonusStates;
        }
    }
}
