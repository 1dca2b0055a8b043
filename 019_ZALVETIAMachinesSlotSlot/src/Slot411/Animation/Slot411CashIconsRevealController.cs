using System;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Slot.Slot.Slot377.Features.CashIcons;

namespace ZALVETIA.Machines.Slot.Slot.Slot411.Animation
{
    /// <summary>
    /// Slot411's reveal of a spin's cash icons: each one's amount at the spin's bet shown in turn, a pause apart (its
    /// length invented), or all at once with fast spins; it answers how many it revealed (all but those a cancelled spin
    /// left).
    /// </summary>
    public class Slot411CashIconsRevealController
    {
        private static readonly TimeSpan RevealPause = TimeSpan.FromMilliseconds(300);

        private readonly Slot377CashIconsProcessor _cashIconsProcessor;

        public Slot411CashIconsRevealController(Slot377CashIconsProcessor cashIconsProcessor)
        {
            _cashIconsProcessor = cashIconsProcessor;
        }

        public async Task<int> RevealCashIconsAsync(CancellationToken token)
        {
            var revealed = 0;
            try
            {
                foreach (var icon in _cashIconsProcessor.Icons)
                {
                    await Task.Delay(RevealPause, token);
                    icon.UpdateBet(_cashIconsProcessor.Bet);
                    revealed++;
                }
            }
            catch (OperationCanceledException)
            {
            }
            return revealed;
        }

        public Task<int> RevealFastSpinCashIconsAsync(CancellationToken token)
        {
            var revealed = 0;
            foreach (var icon in _cashIconsProcessor.Icons)
            {
                if (token.IsCancellationRequested)
                {
                    break;
                }
                icon.UpdateBet(_cashIconsProcessor.Bet);
                revealed++;
            }
            return Task.FromResult(revealed);
        }
    }
}
