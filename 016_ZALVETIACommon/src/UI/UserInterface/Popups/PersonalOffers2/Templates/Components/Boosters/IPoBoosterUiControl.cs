/*
 * Declares a booster control whose one member sets a long amount.
 */
namespace ZALVETIA.Common.UI.UserInterface.Popups.PersonalOffers2.Templates.Components.Boosters {
    public interface IPoBoosterUiControl {
        void SetAmount(long amount);
    }
}
