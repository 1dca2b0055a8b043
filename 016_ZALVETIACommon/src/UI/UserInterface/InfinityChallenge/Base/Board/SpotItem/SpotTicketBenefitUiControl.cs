/*
 * Shows a lottery ticket benefit on a board spot. InitializeAsync reads a Package from the spot,
 * sends the ticket node's state machine the event for that ticket size and writes the package's
 * total quantity into the notification text. The ticket, notification and text nodes are found as
 * a chain in InitializeComponents, which has to run first. Each public Ticket_ and
 * TicketNotification_ method sends one States constant to its node. InitializeAsync calls none of
 * the notification methods.
 */
using System.Threading.Tasks;
using Slots.Common.API.Model.LotteryTickets;
using ZALVETIA.Common.Model.Challenges.Infinity;
using ZALVETIA.Common.Model.DynamicAssets;
using ZALVETIA.Common.UI.UserInterface.BenefitIcons.SpecialItems;
using ZALVETIA.Common.UI.UserInterface.BoardGames.Board.SpotItem;
using ZALVETIA.Common.UserInterface.LotteryTickets.Models;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;
using System.Collections.Generic;

namespace ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.Board.SpotItem
{
    [DynamicSceneResource("{InfinityCommon}/BoardCommon/spotTicket.object")]
    [NotUniquePerMoment(30)]
    public class SpotTicketBenefitUiControl : UiControl, IInfinityChallengeBoardSpotItem, IBoardGameSpotItem
    {
        #region Resources

        protected ControlNode _ticket;
        protected ControlNode _ticketNotification;
        protected BitmapTextNode _ticketNotificationTxt;

        #endregion

        public SpotTicketBenefitUiControl(AbstractNode rootNode) : base(rootNode) { }
        public new ContainerNode Node => this;

        public void InitializeDynamicAssets(SpotItemDynamicAssets assets) { }

        public Task InitializeAsync(InternalSpotInfo spotInfo) {
            // spotInfo itself has to be non-null because it is dereferenced directly. A null
            // benefit returns without touching any node.
            if (spotInfo.BenefitInfo == null) {
                return Task.CompletedTask;
            }

            // A benefit that is not a Package also leaves the spot unchanged, including its
            // notification text.
            if (!(spotInfo.BenefitInfo is Package package)) {
                return Task.CompletedTask;
            }

            // PackageTypeId is cast to TicketType, and the eleven sizes map in order to ticket_1
            // through ticket_11: Small sends ticket_1, Large sends ticket_3 and Minor sends
            // ticket_11. An id matching no case sends no event but still reaches the text update
            // below.
            switch ((TicketType)package.PackageTypeId) {
                case TicketType.Small:
                    Ticket_Ticket1();
                    break;
                case TicketType.Medium:
                    Ticket_Ticket2();
                    break;
                case TicketType.Large:
                    Ticket_Ticket3();
                    break;
                case TicketType.XL:
                    Ticket_Ticket4();
                    break;
                case TicketType.XXL:
                    Ticket_Ticket5();
                    break;
                case TicketType.XXXL:
                    Ticket_Ticket6();
                    break;
                case TicketType.Petit:
                    Ticket_Ticket7();
                    break;
                case TicketType.Tiny:
                    Ticket_Ticket8();
                    break;
                case TicketType.Little:
                    Ticket_Ticket9();
                    break;
                case TicketType.Mini:
                    Ticket_Ticket10();
                    break;
                case TicketType.Minor:
                    Ticket_Ticket11();
                    break;
            }

            // This runs for every Package, whatever its ticket type, and shows TotalQuantity as
            // its plain ToString text.
            _ticketNotificationTxt.TextRenderer.Text = package.TotalQuantity.ToString();
            return Task.CompletedTask;
        }

        public void InitializeSpecialItemBadgeAsync(List<AlbumSpecialItemBadgeUiControl> itemBadgeUiControls) { }

        /// <summary>
        /// Each helper forwards one States constant to the ticket node's state machine. They are
        /// public, so other code can also switch the ticket look directly.
        /// </summary>
        public void Ticket_Ticket1() => _ticket.StateMachine.SendEvent(States.Ticket1);
        public void Ticket_Ticket2() => _ticket.StateMachine.SendEvent(States.Ticket2);
        public void Ticket_Ticket3() => _ticket.StateMachine.SendEvent(States.Ticket3);
        public void Ticket_Ticket4() => _ticket.StateMachine.SendEvent(States.Ticket4);
        public void Ticket_Ticket5() => _ticket.StateMachine.SendEvent(States.Ticket5);
        public void Ticket_Ticket6() => _ticket.StateMachine.SendEvent(States.Ticket6);
        public void Ticket_Ticket7() => _ticket.StateMachine.SendEvent(States.Ticket7);
        public void Ticket_Ticket8() => _ticket.StateMachine.SendEvent(States.Ticket8);
        public void Ticket_Ticket9() => _ticket.StateMachine.SendEvent(States.Ticket9);
        public void Ticket_Ticket10() => _ticket.StateMachine.SendEvent(States.Ticket10);
        public void Ticket_Ticket11() => _ticket.StateMachine.SendEvent(States.Ticket11);
        /// <summary>
        /// These two drive the notification node rather than the ticket node.
        /// </summary>
        public void TicketNotification_Default() => _ticketNotification.StateMachine.SendEvent(States.Default);
        public void TicketNotification_Hide() => _ticketNotification.StateMachine.SendEvent(States.Hide);

        protected override void InitializeComponents() {
            _ticket = _sceneObject.FindById<ControlNode>("ticket");
            // The notification is searched inside the ticket node and its text inside the
            // notification, so these three lookups have to stay in this order.
            _ticketNotification = _ticket.FindById<ControlNode>("ticketNotification");
            _ticketNotificationTxt = _ticketNotification.FindById<BitmapTextNode>("ticketNotificationTxt");
            base.InitializeComponents();
        }

        /// <summary>
        /// These strings are passed unchanged to SendEvent, so renaming one changes which event the
        /// scene's state machine receives.
        /// </summary>
        public static class States
        {
            public const string Ticket1 = "ticket_1";
            public const string Ticket2 = "ticket_2";
            public const string Ticket3 = "ticket_3";
            public const string Ticket4 = "ticket_4";
            public const string Ticket5 = "ticket_5";
            public const string Ticket6 = "ticket_6";
            public const string Ticket7 = "ticket_7";
            public const string Ticket8 = "ticket_8";
            public const string Ticket9 = "ticket_9";
            public const string Ticket10 = "ticket_10";
            public const string Ticket11 = "ticket_11";
            public const string Default = "default";
            public const string Hide = "hide";
        }
    }
}
