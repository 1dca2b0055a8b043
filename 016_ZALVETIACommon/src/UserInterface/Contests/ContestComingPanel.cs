/*
 * Shows the contest panel's coming-soon scene as soon as the state is built; this constructor
 * attaches no button handlers, and ContestLevelLimitationPanel inherits it unchanged.
 */
using ZALVETIA.Common.UI.UserInterface.BenefitIcons.Factory;
using Slots.Common;
using Slots.Common.Screen;

namespace ZALVETIA.Common.UserInterface.Contests
{
    /// <summary>
    /// The contest panel before a contest starts.
    /// </summary>
    class ContestComingPanel : ContestPanelState
    {
        public ContestComingPanel(IContestPanelEventHandler eventHandler, IUiControlFactory uiControlFactory,
            IBenefitIconsUiControlFactory benefitIconsUiControlFactory, SoundManager soundManager)
            : base(eventHandler, uiControlFactory, benefitIconsUiControlFactory, soundManager)
        {
            Panel.SceneRoot_ComingSoon();
        }
    }
}
