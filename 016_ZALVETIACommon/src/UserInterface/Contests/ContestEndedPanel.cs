/*
 * Switches the contest panel to its ended scene when the state is built and turns the play button
 * into a request for a new contest; NoRunningContestPanel reuses this unchanged.
 */
using ZALVETIA.Common.UI.UserInterface.BenefitIcons.Factory;
using Slots.Common;
using Slots.Common.Screen;

namespace ZALVETIA.Common.UserInterface.Contests
{
    /// <summary>
    /// The contest panel once the contest ended: its button starts a new contest.
    /// </summary>
    class ContestEndedPanel : ContestPanelState
    {
        public ContestEndedPanel(IContestPanelEventHandler eventHandler, IUiControlFactory uiControlFactory,
            IBenefitIconsUiControlFactory benefitIconsUiControlFactory, SoundManager soundManager)
            : base(eventHandler, uiControlFactory, benefitIconsUiControlFactory, soundManager)
        {
            Panel.SceneRoot_Ended();
            // Hands the play button to the sound manager, as the login panel does with its button.
            SoundManager.Subscribe(Panel.PlayButton);
            // The null-conditional call makes a click do nothing when no event handler was given.
            Panel.PlayButton.Clicked += () => EventHandler?.OnPlayNewContest();
        }
    }
}
