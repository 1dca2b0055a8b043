using System.Collections.Generic;
using ZALVETIA.Common.Model.BenefitIcons.IconStateModels;

namespace ZALVETIA.Common.UserInterface.Popups.PersonalOffers2.Benefits
{
    /// <summary>
    /// Dralevo point icon states keyed by int; the dictionary is kept as passed, not copied.
    /// </summary>
    public class DralevoOfferBenefit : IOfferBenefit
    {
        public IDictionary<int, DralevoBenefitIconState> DralevoPoints { get; }

        public DralevoOfferBenefit(IDictionary<int, DralevoBenefitIconState> dralevoPoints)
        {
            DralevoPoints = dralevoPoints;
        }
    }
}
