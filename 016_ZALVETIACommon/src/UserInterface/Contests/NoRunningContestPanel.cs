using ZALVETIA.Common.UI.UserInterface.BenefitIcons.Factory;
using Slots.Common;
using Slots.Common.Screen;

namespace ZALVETIA.Common.UserInterface.Contests
{
    /// <summary>
    /// The contest panel where no contest runs: as once one ended, its button starts a new contest.
    /// </summary>
    class NoRunningContestPanel : ContestEndedPanel
    {
        public NoRunningContestPanel(IContestPanelEventHandler eventHandler, IUiControlFactory uiControlFactory,
            IBenefitIconsUiControlFactory benefitIconsUiControlFactory, SoundManager soundManager)
            : base(eventHandler, uiControlFactory, benefitIconsUiControlFactory, soundManager)
        {
        }
    }
}
