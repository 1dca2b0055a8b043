using System.Threading.Tasks;
using Slots.Common.Screen;
using ZALVETIA.Common.UI.Model.Reward;

namespace ZALVETIA.Common.UI.UserInterface.BenefitIcons.Factory
{
    /// <summary>
    /// Makes a reward row's items: a reward's benefit icon (in its look for a row of one reward
    /// alone, or of several) and the plus sign between two rewards.
    /// </summary>
    public interface IBenefitRewardItemsUiControlFactory
    {
        Task<LayoutElementUiControl> GetBenefitIconUiControl(RewardInfo rewardInfo, bool isSingleReward);

        Task<LayoutElementUiControl> GetPlusRewardSeparator();
    }
}
