/*
 * Values: LoyalRating 0, IgnoredRating 1, NotLoyalRating 2 and Undefined 3, so the default is
 * LoyalRating, not Undefined.
 */
namespace ZALVETIA.Common.UI.UserInterface.Popups.RateUsPopups
{
    public enum LoyalRatingResult
    {
        LoyalRating = 0,
        IgnoredRating,
        NotLoyalRating,
        Undefined
    }
}
