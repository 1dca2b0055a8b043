using System;
using System.Threading;
using System.Threading.Tasks;
using Slots.Common;
using ZALVETIA.Machines.Slot.Footer;

namespace ZALVETIA.Machines.Shared.Slot.Footer.WinAmount
{
    /// <summary>
    /// The win amount on the slot's footer as the MAAS machines' workers set it, count it up and add to it: the amount is
    /// kept here and shown on the footer (FooterComponent's footer, made when the slot loads) each time it changes. The
    /// win the workers set at once (DefaultUpdateWinEvent) is heard on the machine's event aggregator until its scope ends.
    /// </summary>
    public class FooterWinAmountController : IFooterWinAmountController, IFooterWinAmountCalculatorController,
        IListener<DefaultUpdateWinEvent>, IDisposable
    {
        /// <summary>Milliseconds between two steps of a count-up.</summary>
        private const int STEP_DURATION = 33;

        private readonly FooterComponent _footerComponent;
        private readonly IEventAggregator _eventAggregator;
        /// <summary>The amounts set so far: a count-up shows its steps only while no later amount is set.</summary>
        private int _amountsSet;

        public FooterWinAmountController(FooterComponent footerComponent, IEventAggregator eventAggregator)
        {
            _footerComponent = footerComponent;
            _eventAggregator = eventAggregator;
            _eventAggregator.AddListener(this);
        }

        public long CurrentWinAmount { get; private set; }

        protected SpinStopFooter Footer => _footerComponent?.Footer;

        public void SetAmount(long winAmount)
        {
            _amountsSet++;
            CurrentWinAmount = winAmount;
            ShowAmount(winAmount);
        }

        /// <summary>Counts the shown amount from the current one to winAmount in even steps over animDuration milliseconds (an amount set meanwhile ends it).</summary>
        public async Task SetAmountAsync(long winAmount, int animDuration, CancellationToken token)
        {
            var from = CurrentWinAmount;
            CurrentWinAmount = winAmount;
            var set = ++_amountsSet;
            var steps = Math.Max(1, animDuration / STEP_DURATION);
            for (var step = 1; step < steps; step++)
            {
                await Task.Delay(animDuration / steps, token);
                if (set != _amountsSet)
                {
                    return;
                }
                ShowAmount(from + (winAmount - from) * step / steps);
            }
            ShowAmount(winAmount);
        }

        public void Reset()
        {
            SetAmount(0);
        }

        public void AddAmount(long winAmount)
        {
            SetAmount(CurrentWinAmount + winAmount);
        }

        public Task AddAmountAsync(long winAmount, int animDuration, CancellationToken token)
        {
            return SetAmountAsync(CurrentWinAmount + winAmount, animDuration, token);
        }

        /// <summary>Adds the win; with a duration the shown amount counts up to it while the caller goes on.</summary>
        public void UpdateAmount(long winAmount, int animDuration = 0)
        {
            if (animDuration <= 0)
            {
                AddAmount(winAmount);
                return;
            }
            _ = AddAmountAsync(winAmount, animDuration, CancellationToken.None);
        }

        public void Handle(DefaultUpdateWinEvent message)
        {
            SetAmount(message.WinAmount);
        }

        public void Dispose()
        {
            _eventAggregator.RemoveListener(this);
        }

        protected virtual void ShowAmount(long winAmount)
        {
            Footer?.SetWin(winAmount);
        }
    }
}
