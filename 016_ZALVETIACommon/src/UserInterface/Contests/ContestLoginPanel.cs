using ZALVETIA.Common.UI.UserInterface.BenefitIcons.Factory;
using Slots.Common;
using Slots.Common.Screen;

namespace ZALVETIA.Common.UserInterface.Contests
{
    /// <summary>
    /// The contest panel of a user not signed in: its button signs in, so that the contest can rank the user.
    /// </summary>
    class ContestLoginPanel : ContestPanelState
    {
        public ContestLoginPanel(IContestPanelEventHandler eventHandler, IUiControlFactory uiControlFactory,
            IBenefitIconsUiControlFactory benefitIconsUiControlFactory, SoundManager soundManager)
            : base(eventHandler, uiControlFactory, benefitIconsUiControlFactory, soundManager)
        {
            Panel.SceneRoot_ConnectToFacebook();
            SoundManager.Subscribe(Panel.LoginButton);
            Panel.LoginButton.Clicked += () => EventHandler?.OnLogin();
        }
    }
}
