/*
 * Wraps the badge-reward scene as a layout element and exposes its Badge container, which
 * InitializeComponents looks up, so other code can place content into it.
 */
using System;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;
using ZALVETIA.Common.UserInterface.LotteryTickets.Models;

namespace ZALVETIA.Common.UI.UserInterface.Challenges.Regular
{
    /// <summary>
    /// The reward row's badge: the challenge's badge image is loaded into its holder.
    /// </summary>
    [SceneResource("Challenges/ChallengesCenter/Rewards/badgeReward.object")]
    public class BadgeRewardUiControl : LayoutElementUiControl
    {
        /// <summary>
        /// Stays null until InitializeComponents assigns it.
        /// </summary>
        public ContainerNode Badge { get; private set; }

        public BadgeRewardUiControl(AbstractNode root)
            : base(root)
        {
        }

        protected override void InitializeComponents()
        {
            // The id must match the node's id in badgeReward.object.
            Badge = _sceneObject.FindById<ContainerNode>("Badge");
        }
    }
}
