/*
 * Keeps one text node in step with a jackpot item's win amount: Subscribe hooks the change event
 * and shows the current value at once, and Unsubscribe detaches the handler.
 */
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot;
using Evtero.Ext;
using Evtero.Utils;
using Evtero.Scene.V3;

namespace ZALVETIA.Machines.Slot.Slot.Slot212
{
    public class Slot212JackpotPanelItem : IJackpotItemListener
    {
        private readonly AbstractTextRendererNode _text;
        private readonly IJackpotCountingAnimation _countingAnimation;
        private readonly IJackpotItem _item;

        public Slot212JackpotPanelItem(IJackpotItem item, AbstractTextRendererNode text, IJackpotCountingAnimation countingAnimation)
        {
            _item = item;
            _text = text;
            _countingAnimation = countingAnimation;
        }

        public void Subscribe()
        {
            _item.WinAmountChanged += OnWinAmountChanged;

            OnWinAmountChanged(_item.WinAmount);
        }

        private void OnWinAmountChanged(long winAmount)
        {
            // The start and end values are equal, so no count up from an older amount is
            // requested, and the callback writes the number with comma separators.
            _countingAnimation.Start(winAmount, winAmount, v =>
            {
                _text.TextRenderer.Text = v.ToCommaSeparatedString();
            });
        }

        public void Unsubscribe()
        {
            _item.WinAmountChanged -= OnWinAmountChanged;
        }
    }
}
