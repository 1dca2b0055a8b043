/*
 * Carries boost icon states keyed by int, and the constructor keeps the caller's dictionary
 * reference rather than a copy.
 */
using System.Collections.Generic;
using ZALVETIA.Common.Model.BenefitIcons.IconStateModels;

namespace ZALVETIA.Common.UserInterface.Popups.PersonalOffers2.Benefits
{
    public class BoostOfferPurchaseBenefit : IOfferBenefit
    {
        public  IDictionary<int,BoostBenefitIconState> BoostStates { get;}

        public BoostOfferPurchaseBenefit(IDictionary<int,BoostBenefitIconState> boostStates)
        {
            BoostStates = boostStates;
        }
    }
}
