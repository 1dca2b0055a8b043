/*
 * Locked variant of the ticket inventory widget. It implements the same interface as the unlocked
 * one so callers can use either, but it only shows static text. Its animation members finish at
 * once and SpendTicketsDuration is 0, so code that waits on them moves on immediately. Its nodes
 * are looked up directly under the scene object, not under a tickets container.
 */
using Evtero.Fsm;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;
using System;
using System.Threading.Tasks;

namespace ZALVETIA.Common.UI.UserInterface.LotteryTickets
{
    [SceneResource("Lottery/TicketsNewLook/LotteryLockedTicket.object")]
    public class TicketLockedInventoryNewLookUiControl : UiControl, ITicketInventoryUiControl
    {
        protected Evtero.Scene.V3.Widgets.ButtonNode _ticketBtn;
        protected MultilineBitmapTextNode _totalTicketsLocked;
        protected MultilineBitmapTextNode _ticketsBalanceLocked;
        public event Action OnInventoryButtonClicked;

        public int SpendTicketsDuration => 0;
        public Task StartPachinkoAnimationAsync() { return Task.CompletedTask; }

        public Task RewardTickets(long newValue) { return Task.CompletedTask; }

        public Task SpendTickets(long newValue) { return Task.CompletedTask; }

        public TicketLockedInventoryNewLookUiControl(AbstractNode rootNode)
            : base(rootNode)
        {
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
            // Same forwarding as the unlocked widget: the null-conditional raise ignores clicks
            // with no subscribers. This requires _ticketBtn to be set by InitializeComponents
            // first.
            _ticketBtn.Clicked += (() =>
            {
                OnInventoryButtonClicked?.Invoke();
            });
        }
        public void SetValue(long ticketsAmount)
        {
            // Writes the raw number directly; there is no animated count as in the unlocked
            // widget.
            _ticketsBalanceLocked.TextRenderer.Text = ticketsAmount.ToString();
        }

        public void SetRequiredValue(long requiredValue)
        {
            _totalTicketsLocked.TextRenderer.Text = requiredValue.ToString();
        }

        public void TicketBtn_Up()
        {
            _ticketBtn.StateMachine.SendEvent(States.Up);
        }

        protected override void InitializeComponents()
        {
            // These ids sit at the top of the scene object, so the scene must not nest them inside
            // another container.
            _ticketBtn = _sceneObject.FindById<ButtonNode>("ticketBtn");
            _totalTicketsLocked = _sceneObject.FindById<MultilineBitmapTextNode>("totalTicketsLocked");
            _ticketsBalanceLocked = _sceneObject.FindById<MultilineBitmapTextNode>("ticketsBalanceLocked");
            base.InitializeComponents();
        }

        public static class States
        {
            public const string Up = "up";
        }
    }
}
