/*
 * Two string fields for a two-part countdown; both are set-only, so their values cannot be read
 * back.
 */
namespace ZALVETIA.Common.UI.UserInterface.Palace.UpgradeItemsPanel
{
    public interface IPalaceRooftopNavigationCoutdown
    {
        string CountdownFirstField { set; }
        string CountdownSecondField { set; }
    }
}
