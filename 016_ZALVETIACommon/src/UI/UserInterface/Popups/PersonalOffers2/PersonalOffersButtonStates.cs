/*
 * FreeButtonText is 1 and BuyButtonText 2, so the default, 0, has no name; Value holds each state
 * string.
 */
using Evtero.Ext;

namespace ZALVETIA.Common.UI.UserInterface.Popups.PersonalOffers2
{
    public enum PersonalOffersButtonStates
    {
        [Value("freeButtonText")]
        FreeButtonText = 1,
        [Value("buyButtonText")]
        BuyButtonText
    }
}
