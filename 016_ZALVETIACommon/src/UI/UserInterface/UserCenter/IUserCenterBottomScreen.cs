/*
 * Declares the user center bottom screen as a bundle of holders, tooltips, tab buttons and touch
 * hooks, plus sound, content, tab and timer calls. Content is swapped through SetContent with any
 * AbstractNode, and tab changes go through ToTab with a string state. The screen is disposable.
 */
using System;
using ZALVETIA.Common.UI.UserInterface.UserCenter.Inbox;
using ZALVETIA.Common.UserInterface;
using ZALVETIA.Common.UserInterface.Widgets;
using Evtero;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;

namespace ZALVETIA.Common.UI.UserInterface.UserCenter
{
    public interface IUserCenterBottomScreen : IDisposable
    {
        /// <summary>
        /// A read-write bool property, so it is assigned and read rather than called.
        /// </summary>
        bool SetVisibility { get; set; }

        IInboxIconUiControl InboxIconUiControl { get; } 
        
        ContainerNode SceneNode { get; }
		ContainerNode OverlayLoadingPlaceholder { get; }
        
        ControlNode UserInboxPromotionTooltip { get; }
        /// <summary>
        /// A write-only int that cannot be read back.
        /// </summary>
        int UserInboxPromotionTooltipMultiplier { set; }
        ControlNode DoubleFriendsGiftsTooltip { get; }
        ButtonNode InboxTabButton { get; }
        ButtonNode ChallengesTabButton { get; }
        ControlNode ChallengeMaintenanceTooltip { get; }
        ButtonNode UserAvatar { get; }
		WidgetNode CloseTouchHook { get; }
        WidgetNode BackgroundTouchHook { get; }
        ContainerNode SubmenuHolder { get; }
        ContainerNode AvatarPlaceholder { get; }
        ContainerNode BoostLightningAnimationHolder { get; }
        Size ContentSize { get; }
        /// <summary>
        /// A read-write float, so callers can both drive and query the animation progress.
        /// </summary>
        float ScreenAnimationProgress { get; set; }
        ContainerNode HourlyBonusHolder { get; }
        ContainerNode SpecialBonusHolder { get; }
        ContainerNode BonusButtonsHolder { get; }
		ControlNode BoostWheelButtonHolder { get; }
		ContainerNode AdditionalFeaturesButtonHolder { get; }
        ContainerNode HlrTooltipHolder { get; }
        ContainerNode TooltipTouchHookContainer { get; }
        ContainerNode HlrGryphixHolder { get; }

        void PlayOpenSound();
        void PlayCloseSound();
        void SetContent(AbstractNode sceneObject);
        void ToTab(string tabState);
        /// <summary>
        /// Takes a TimeSpan of remaining time, not a point in time.
        /// </summary>
        void SetDoubleFriendsGiftsTime(TimeSpan leftTime);
        void ChallengeMaintenance();
    }
}
