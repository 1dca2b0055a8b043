using System;
using System.Threading;
using System.Threading.Tasks;
using Evtero.Ext;
using Evtero.Scene.V3;
using Evtero.Utils;
using ZALVETIA.Machines.Slot.Footer;

namespace ZALVETIA.Machines.Shared.Slot.Footer
{
    /// <summary>
    /// The free spins' total win on the footer of the machines built from the container: the footer's win text (which
    /// their footers give to the total while free spins run) is the total's text; a count-up rolls its digits from the
    /// shown number to the new total, which is kept as the current total. The footer is the machine's footer component's,
    /// made when the slot loads (the footer component takes this controller, so it is looked up when first used).
    /// </summary>
    public class FooterFreeSpinsTotalWinController : IFooterFreeSpinsTotalWinController, IFooterWithTotalWin
    {
        /// <summary>Milliseconds of a count-up whose caller names none (an invented value).</summary>
        private const int DIGIT_ANIMATION_DURATION = 1000;

        private readonly Lazy<FooterComponent> _footerComponent;

        public FooterFreeSpinsTotalWinController(Lazy<FooterComponent> footerComponent)
        {
            _footerComponent = footerComponent;
        }

        public long CurrentTotalWin { get; set; }

        public BitmapTextNode TotalWinText => _footerComponent.Value.Footer?.SlotFooter?.WinText;

        public void SetActiveFreeSpinsTexts(bool active)
        {
            var holder = _footerComponent.Value.Footer?.SlotFooter?.FreeSpinHolder;
            if (holder != null)
            {
                holder.Visible = active;
            }
        }

        public void ResetCurrentTotalWin()
        {
            CurrentTotalWin = 0;
        }

        public void StartDigitAnimation(long amount)
        {
            _ = StartDigitAnimationAsync(amount, CancellationToken.None);
        }

        public Task StartDigitAnimationAsync(long amount, CancellationToken token)
        {
            return StartDigitAnimationAsync(amount, token, DIGIT_ANIMATION_DURATION);
        }

        /// <summary>Rolls the shown total up to amount over duration milliseconds; cancelled, it shows amount at once.</summary>
        public async Task StartDigitAnimationAsync(long amount, CancellationToken token, int duration)
        {
            CurrentTotalWin = amount;
            var text = TotalWinText;
            if (text == null)
            {
                return;
            }
            if (token.IsCancellationRequested
                || !await text.StartActionAsync(text.GetAnimateTextLabelDigitActionV3(amount, duration), token))
            {
                text.TextRenderer.Text = amount.ToCommaSeparatedString();
            }
        }
    }
}
