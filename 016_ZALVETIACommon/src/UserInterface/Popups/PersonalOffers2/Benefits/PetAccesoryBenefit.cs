/*
 * Carries pet accessory icon states keyed by int, and the constructor stores the given dictionary
 * reference, not a copy.
 */
using System.Collections.Generic;
using ZALVETIA.Common.UI.Model.BenefitIcons.IconStateModels;

namespace ZALVETIA.Common.UserInterface.Popups.PersonalOffers2.Benefits
{
    public class PetAccesoryBenefit : IOfferBenefit
    {
        public IDictionary<int, PetAccessoryBenefitIconState> PetAccessoryStates { get; }

        public PetAccesoryBenefit(IDictionary<int, PetAccessoryBenefitIconState> petAccessoryStates)
        {
            PetAccessoryStates = petAccessoryStates;
        }
    }
}
