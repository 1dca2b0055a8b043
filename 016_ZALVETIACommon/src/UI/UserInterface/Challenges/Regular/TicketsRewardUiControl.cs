using System;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;
using ZALVETIA.Common.UserInterface.LotteryTickets.Models;
using Evtero.Ext;

namespace ZALVETIA.Common.UI.UserInterface.Challenges.Regular
{
    /// <summary>
    /// The reward row's lottery tickets, in the look of their package.
    /// </summary>
    [SceneResource("Challenges/ChallengesCenter/Rewards/ticketsReward.object")]
    public class TicketsRewardUiControl : LayoutElementUiControl
    {
        private ControlNode _ticketsStates;

        /// <summary>
        /// The holder of the tickets' benefit icon.
        /// </summary>
        public ContainerNode Tickets { get; private set; }

        /// <summary>
        /// The tickets take the state of their package's type ("1" for package 1).
        /// </summary>
        public void SetTicketValue(UserCenterTicketModel ticketModel)
        {
            _ticketsStates.PostStateMachineEvent(ticketModel.PackageTypeId.ToString());
        }

        public TicketsRewardUiControl(AbstractNode root)
            : base(root)
        {
        }

        protected override void InitializeComponents()
        {
            _ticketsStates = _sceneObject.FindById<ControlNode>("TicketsStates");
            Tickets = _ticketsStates.FindById<ContainerNode>("Tickets");
        }
    }
}
