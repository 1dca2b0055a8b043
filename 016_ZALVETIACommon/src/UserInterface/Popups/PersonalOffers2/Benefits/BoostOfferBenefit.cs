/*
 * Carries boost indicator controls keyed by int together with one BoostType. The dictionary
 * reference is kept as given, so later changes the caller makes to it show through.
 */
using System.Collections.Generic;
using ZALVETIA.Common.Model.BoostMode.Model;
using ZALVETIA.Common.UserInterface.BoostMode.Indicator;

namespace ZALVETIA.Common.UserInterface.Popups.PersonalOffers2.Benefits
{
    public class BoostOfferBenefit : IOfferBenefit
    {
        public IDictionary<int, BoostIndicatorBaseUiControl> BoostUiControls { get; }
        public BoostType Type { get; }

        public BoostOfferBenefit(IDictionary<int, BoostIndicatorBaseUiControl> uiControls, BoostType type)
        {
            BoostUiControls = uiControls;
            Type = type;
        }
    }
}
