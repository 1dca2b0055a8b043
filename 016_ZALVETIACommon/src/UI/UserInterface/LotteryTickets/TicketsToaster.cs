/*
 * Base class for lottery ticket toasters. Subclasses supply the text nodes, a map from ticket type
 * to a state action, and the show and hide animations. This class fills in the text and runs the
 * animations under one cancellation source. Disposal cancels that source so a pending show or hide
 * ends without an error reaching the caller, then stops the subclass's animation.
 */
using ZALVETIA.Common.UserInterface.LotteryTickets.Models;
using Evtero.Scene.V3;
using Slots.Common.Screen;
using Slots.Common.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ZALVETIA.Common.UI.UserInterface.LotteryTickets
{
    public abstract class TicketsToaster : UiControl
    {
        protected Dictionary<TicketType, Action> _ticketStates;
        private readonly CancellationTokenSource _ctSource = new CancellationTokenSource();

        public abstract bool IsOpened { get; }
        public abstract MultilineBitmapTextNode TicketsAmount { get; }
        public abstract BitmapTextNode TicketsValue { get; }

        protected TicketsToaster(AbstractNode rootNode) : base(rootNode)
        {
            // Runs the abstract initializer from the base constructor, before any subclass
            // constructor body. An override must therefore not depend on fields that body would
            // set.
            InitializeTicketStatesModel();
        }

        public void SetTicketsAmount(long amount)
        {
            TicketsAmount.TextRenderer.Text = amount.ToString();
        }

        public void SetTicketsValue(long value)
        {
            TicketsValue.TextRenderer.Text = value.ToShortNotation("0.#");
        }

        public void SetTicketsType(TicketType packageType)
        {
            // Single throws InvalidOperationException when packageType is not a key in the map.
            // Dictionary keys are unique, so more than one match cannot occur.
            _ticketStates.Single(x => x.Key == packageType).Value.Invoke();
        }

        public async Task ShowToasterAsync()
        {
            try
            {
                await ShowAnimationAsync(_ctSource.Token);
            }
            catch (OperationCanceledException) { }
        }

        public async Task HideToasterAsync()
        {
            // Once the source has been cancelled by Dispose, hiding returns at once without
            // touching the animation.
            if (_ctSource.IsCancellationRequested)
                return;

            try
            {
                await HideAnimationAsync(_ctSource.Token);
            }
            catch (OperationCanceledException) { }
        }

        protected abstract Task ShowAnimationAsync(CancellationToken ct);
        protected abstract Task HideAnimationAsync(CancellationToken ct);
        protected abstract void InitializeTicketStatesModel();
        protected abstract void StopToasterAnimation();

        protected override void Dispose(bool disposing)
        {
            // Cancelling first lets pending show and hide awaits observe the token. Their catch
            // blocks swallow the OperationCanceledException.
            _ctSource.Cancel();
            _ctSource.Dispose();
            StopToasterAnimation();
            base.Dispose(disposing);
        }
    }
}
