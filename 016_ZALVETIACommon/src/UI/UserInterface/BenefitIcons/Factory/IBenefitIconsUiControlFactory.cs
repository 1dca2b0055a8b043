using System.Threading.Tasks;
using Slots.Common.Screen;
using ZALVETIA.Common.UserInterface.Popups.Buy.Coins;

namespace ZALVETIA.Common.UI.UserInterface.BenefitIcons.Factory
{
    /// <summary>
    /// Builds the icon a benefit is shown with; the value picks the variant (a chest's type id, a
    /// ticket package's type, a boost's duration).
    /// </summary>
    public interface IBenefitIconsUiControlFactory
    {
        Task<LayoutElementUiControl> GetBenefitIconUiControl(BenefitIconType type, int value, BenefitIconUiControlSize size);

        /// <summary>
        /// The chest icon of a contest's prize.
        /// </summary>
        Task<LayoutElementUiControl> GetContestIconUiControl();
    }
}
