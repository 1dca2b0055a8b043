/*
 * Concrete toaster backed by the new-look toaster scene. Show and hide are state machine events on
 * the toaster node, wrapped with the base class's token, and IsOpened checks whether that node is
 * in the show state. Ticket sizes map to events on a separate tickets node through the dictionary
 * built in InitializeTicketStatesModel, which the base SetTicketsType looks up. The overridden
 * properties expose the amount and value text nodes to the base class.
 */
using Core.Utils;
using ZALVETIA.Common.UserInterface.LotteryTickets.Models;
using Evtero.Ext;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Scene.Resources;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace ZALVETIA.Common.UI.UserInterface.LotteryTickets
{
    [SceneResource("Lottery/ToasterNewLook/Toaster.object")]
    public class TicketsToasterNewLook : TicketsToaster
    {
        protected Evtero.Scene.V3.ControlNode _toaster;
        protected ButtonNode _touchArea;
        protected Evtero.Scene.V3.ControlNode _tickets;
        protected MultilineBitmapTextNode _num;
        protected BitmapTextNode _value;
        /// <summary>
        /// True only while the toaster is in the show state. After the hide sequence posts Default,
        /// it reads false again.
        /// </summary>
        public override bool IsOpened => _toaster.IsInState(States.Show);
        public override MultilineBitmapTextNode TicketsAmount => _num;
        public override BitmapTextNode TicketsValue => _value;
        public TicketsToasterNewLook(AbstractNode rootNode)
            : base(rootNode)
        {
        }

        protected override Task ShowAnimationAsync(CancellationToken ct)
        {
            // The posted event's task is wrapped with WithFastCancellation using ct, the base
            // class's token. The base catches the OperationCanceledException that results.
            return _toaster.PostStateMachineEventAsync(States.Show).WithFastCancellation(ct);
        }

        protected override async Task HideAnimationAsync(CancellationToken ct)
        {
           // Hide is awaited before Default is posted, so the toaster returns to its resting state
           // only after the hide. If the awaited hide throws on cancellation, the Default post is
           // skipped.
           await _toaster.PostStateMachineEventAsync(States.Hide).WithFastCancellation(ct);
           await _toaster.PostStateMachineEventAsync(States.Default).WithFastCancellation(ct);
        }

        protected override void InitializeTicketStatesModel()
        {
            // Method groups bound to this instance are stored here, not called. _tickets only
            // needs to be set by the time SetTicketsType invokes one. The eleven entries each pair
            // a ticket type with the method that sends the state of the same name. A TicketType
            // value without an entry makes SetTicketsType throw.
            _ticketStates = new Dictionary<TicketType, System.Action>
            {
                {TicketType.Small, Tickets_Small},
                {TicketType.Medium, Tickets_Medium},
                {TicketType.Large, Tickets_Large},
                {TicketType.XL, Tickets_XL},
                {TicketType.XXL, Tickets_XXL},
                {TicketType.XXXL, Tickets_XXXL},
                {TicketType.Petit, Tickets_Petit},
                {TicketType.Tiny, Tickets_Tiny},
                {TicketType.Little, Tickets_Little},
                {TicketType.Mini, Tickets_Mini},
                {TicketType.Minor, Tickets_Minor}
            };
        }

        protected override void StopToasterAnimation()
        {
            // Called from the base Dispose after the cancellation source has been cancelled and
            // disposed.
            _toaster.StateMachine.Stop();
        }

        public void Toaster_Default()
        {
            _toaster.StateMachine.SendEvent(States.Default);
        }

        public void Toaster_Show()
        {
            _toaster.StateMachine.SendEvent(States.Show);
        }

        public void Toaster_Hide()
        {
            _toaster.StateMachine.SendEvent(States.Hide);
        }

        public void TouchArea_Up()
        {
            _touchArea.StateMachine.SendEvent(States.Up);
        }

        /// <summary>
        /// The Tickets_ methods send events to the tickets node rather than the toaster node, so
        /// choosing a size does not affect IsOpened.
        /// </summary>
        public void Tickets_Small()
        {
            _tickets.StateMachine.SendEvent(States.Small);
        }

        public void Tickets_Medium()
        {
            _tickets.StateMachine.SendEvent(States.Medium);
        }

        public void Tickets_Large()
        {
            _tickets.StateMachine.SendEvent(States.Large);
        }

        public void Tickets_XL()
        {
            _tickets.StateMachine.SendEvent(States.XL);
        }

        public void Tickets_XXL()
        {
            _tickets.StateMachine.SendEvent(States.XXL);
        }

        public void Tickets_XXXL()
        {
            _tickets.StateMachine.SendEvent(States.XXXL);
        }

        public void Tickets_Petit()
        {
            _tickets.StateMachine.SendEvent(States.Petit);
        }

        public void Tickets_Tiny()
        {
            _tickets.StateMachine.SendEvent(States.Tiny);
        }

        public void Tickets_Little()
        {
            _tickets.StateMachine.SendEvent(States.Little);
        }

        public void Tickets_Mini()
        {
            _tickets.StateMachine.SendEvent(States.Mini);
        }

        public void Tickets_Minor()
        {
            _tickets.StateMachine.SendEvent(States.Minor);
        }

        protected override void InitializeComponents()
        {
            _toaster = _sceneObject.FindById<Evtero.Scene.V3.ControlNode>("toaster");
            // Every child node is looked up under the toaster node, so the scene must nest
            // touchArea, tickets, num and value inside toaster.
            _touchArea = _toaster.FindById<ButtonNode>("touchArea");
            _tickets = _toaster.FindById<Evtero.Scene.V3.ControlNode>("tickets");
            _num = _toaster.FindById<MultilineBitmapTextNode>("num");
            _value = _toaster.FindById<BitmapTextNode>("value");
            base.InitializeComponents();
        }

        public static class States
        {
            public const string Default = "default";
            public const string Show = "show";
            public const string Hide = "hide";
            public const string Up = "up";
            public const string Small = "small";
            public const string Medium = "medium";
            public const string Large = "large";
            public const string XL = "XL";
            public const string XXL = "XXL";
            public const string XXXL = "XXXL";
            public const string Petit = "petit";
            public const string Tiny = "tiny";
            public const string Little = "little";
            public const string Mini = "mini";
            public const string Minor = "minor";
        }
    }
}
