using ZALVETIA.Common.UI.UserInterface.BenefitIcons.Factory;
using Slots.Common;
using Slots.Common.Screen;

namespace ZALVETIA.Common.UserInterface.Contests
{
    /// <summary>
    /// The contest panel of a user below the level that contests open at: as before a contest starts.
    /// </summary>
    class ContestLevelLimitationPanel : ContestComingPanel
    {
        public ContestLevelLimitationPanel(IContestPanelEventHandler eventHandler, IUiControlFactory uiControlFactory,
            IBenefitIconsUiControlFactory benefitIconsUiControlFactory, SoundManager soundManager)
            : base(eventHandler, uiControlFactory, benefitIconsUiControlFactory, soundManager)
        {
        }
    }
}
