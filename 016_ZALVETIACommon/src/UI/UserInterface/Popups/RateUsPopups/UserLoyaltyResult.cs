/*
 * Loyalty results; LoyalToRate is 0, so unset values read as LoyalToRate.
 */
namespace ZALVETIA.Common.UI.UserInterface.Popups.RateUsPopups
{
    public enum UserLoyaltyResult
    {
        LoyalToRate,
        NotLoyalToRate,
        Undefined        
    }
}
