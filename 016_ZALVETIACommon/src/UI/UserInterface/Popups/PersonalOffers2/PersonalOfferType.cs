/*
 * Values: RegularLegacy 0, Regular 1, Upgrade 4 and NewStore 5; 2 and 3 have no name.
 */
namespace ZALVETIA.Common.UI.UserInterface.Popups.PersonalOffers2
{
    public enum PersonalOfferType
    {
        RegularLegacy,
        Regular,
        Upgrade = 4,
        NewStore
    }
}
