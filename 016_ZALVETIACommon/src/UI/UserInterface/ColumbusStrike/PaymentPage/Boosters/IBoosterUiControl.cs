/*
 * Booster control that takes a long amount to show.
 */
namespace ZALVETIA.Common.UI.UserInterface.ColumbusStrike.PaymentPage.Boosters
{
    public interface IBoosterUiControl
    {
        void SetAmount(long amount);
    }
}
