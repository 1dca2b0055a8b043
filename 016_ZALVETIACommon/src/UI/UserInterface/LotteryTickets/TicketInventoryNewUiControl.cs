/*
 * Shows the ticket balance and the required total on a scene widget, and animates changes to the
 * balance. RewardTickets and SpendTickets both go through UpdateBalanceAsync. It counts the
 * displayed number toward the new value while posting the matching state. The count runs for the
 * length of that state's enter action. The animator is tied to the game's frame pulse in the
 * constructor and released in Dispose, after the tickets state machine is stopped.
 */
using ZALVETIA.Common.Model.Utils;
using Evtero.Ext;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Evtero.Utils;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;
using System;
using System.Threading.Tasks;

namespace ZALVETIA.Common.UI.UserInterface.LotteryTickets
{
    [SceneResource("Lottery/TicketsNewLook/LotteryTicket.object")]
    [NotUniquePerMoment(2)]
    public class TicketInventoryNewUiControl : UiControl, ITicketInventoryUiControl
    {
        private readonly Animator _balanceAnimator;

        protected Evtero.Scene.V3.ControlNode _tickets;
        protected Evtero.Scene.V3.Widgets.ButtonNode _ticketBtn;
        protected MultilineBitmapTextNode _totalTickets;
        protected MultilineBitmapTextNode _ticketsBalance;
        protected ContainerNode _ticket_icon;
        public event Action OnInventoryButtonClicked;

        /// <summary>
        /// The duration of the SpendTickets state as the scene reports it, truncated toward zero by
        /// the int cast.
        /// </summary>
        public int SpendTicketsDuration => (int)_tickets.FindStateDuration(States.SpendTickets);
        
        public TicketInventoryNewUiControl(AbstractNode rootNode)
            : base(rootNode)
        {
            _balanceAnimator = new Animator(Game.FramePulse);
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
            // Re-raises the button click as OnInventoryButtonClicked. The null-conditional call
            // makes a click with no subscribers a no-op. _ticketBtn must already be set by
            // InitializeComponents when this runs.
            _ticketBtn.Clicked += (() =>
            {
                OnInventoryButtonClicked?.Invoke();
            });
        }

        public Task RewardTickets(long newValue)
        {
            return UpdateBalanceAsync(newValue, States.Animation);
        }

        public Task SpendTickets(long newValue)
        {
            return UpdateBalanceAsync(newValue, States.SpendTickets);
        }

        public void SetValue(long ticketsAmount)
        {
            _ticketsBalance.TextRenderer.Text = ticketsAmount.ToString();
        }

        public void SetRequiredValue(long requiredValue)
        {
            _totalTickets.TextRenderer.Text = requiredValue.ToString();
        }

        public Task StartPachinkoAnimationAsync()
        {
            // After disposal the state machine has been stopped, so this returns a completed task
            // instead of posting.
            if(IsDisposed)
                return Task.CompletedTask;

            return _tickets.PostStateMachineEventAsync(States.UltraZoneStart);
        }

        private Task UpdateBalanceAsync(long newValue, string animationType)
        {
            var stateDuration = _tickets.StateMachine.FindStateById(animationType).EnterAction.DurationInMilliseconds;
            
            int currentValue;
            // The start value is read back from the displayed text rather than stored. With 12
            // shown and newValue 20, the animator interpolates linearly from 12 to 20 and writes
            // each value as text. If the text does not parse as an int, the count starts from 0.
            var currentValueParsed = int.TryParse(_ticketsBalance.TextRenderer.Text, out currentValue) ? currentValue : 0;

            // The returned task completes only when both the number animation and the posted state
            // event have finished.
            return
                Task.WhenAll(
                    _balanceAnimator.InterpolateAsync(stateDuration, currentValueParsed, newValue, value => _ticketsBalance.TextRenderer.Text = value.ToString(), MathHelper.LinearInterpolation),
                    _tickets.PostStateMachineEventAsync(animationType));
        }

        protected override void Dispose(bool disposing)
        {
            _tickets.StateMachine.Stop();
            _balanceAnimator.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// The parameterless Tickets_ and TicketBtn_ methods send events without returning a task,
        /// so nothing can wait for the transition.
        /// </summary>
        public void Tickets_Default()
        {
            _tickets.StateMachine.SendEvent(States.Default);
        }

        public void Tickets_Animation()
        {
            _tickets.StateMachine.SendEvent(States.Animation);
        }

        public void Tickets_SpendTickets()
        {
            _tickets.StateMachine.SendEvent(States.SpendTickets);
        }

        public void Tickets_UltraZoneStart()
        {
            _tickets.StateMachine.SendEvent(States.UltraZoneStart);
        }

        public void TicketBtn_Up()
        {
            _ticketBtn.StateMachine.SendEvent(States.Up);
        }

        protected override void InitializeComponents()
        {
            _tickets = _sceneObject.FindById<ControlNode>("tickets");
            _ticketBtn = _tickets.FindById<Evtero.Scene.V3.Widgets.ButtonNode>("ticketBtn");
            _totalTickets = _tickets.FindById<MultilineBitmapTextNode>("totalTickets");
            _ticketsBalance = _tickets.FindById<MultilineBitmapTextNode>("ticketsBalance");
            _ticket_icon = _tickets.FindById<ContainerNode>("ticket_icon");
            base.InitializeComponents();
        }
        public static class States
        {
            public const string Default = "default";
            public const string Animation = "animation";
            public const string SpendTickets = "spendTickets";
            public const string UltraZoneStart = "ultra_zone_start";
            public const string Up = "up";
        }
    }
}
