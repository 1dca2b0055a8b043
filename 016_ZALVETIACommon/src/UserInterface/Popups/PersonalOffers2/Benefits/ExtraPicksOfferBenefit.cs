/*
 * Carries extra picks icon states keyed by int, keeping the caller's dictionary instance as it is.
 */
using System.Collections.Generic;
using ZALVETIA.Common.Model.BenefitIcons.IconStateModels;

namespace ZALVETIA.Common.UserInterface.Popups.PersonalOffers2.Benefits
{
    public class ExtraPicksOfferBenefit : IOfferBenefit
    {
        public IDictionary<int, ExtraPicksBenefitIconState> ExtraPicks { get; }

        public ExtraPicksOfferBenefit(IDictionary<int, ExtraPicksBenefitIconState> extraPicks)
        {
            ExtraPicks = extraPicks;
        }
    }
}
