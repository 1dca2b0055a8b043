/*
 * Carries collectibles icon states keyed by int, storing the dictionary reference passed to the
 * constructor without copying it.
 */
using System.Collections.Generic;
using ZALVETIA.Common.Model.BenefitIcons.IconStateModels;

namespace ZALVETIA.Common.UserInterface.Popups.PersonalOffers2.Benefits
{
    public class ChestOfferBenefit : IOfferBenefit
    {
        public IDictionary<int, CollectiblesBenefitIconState> BenefitInfos { get; }

        public ChestOfferBenefit(IDictionary<int, CollectiblesBenefitIconState> info)
        {
            BenefitInfos = info;
        }
    }
}
