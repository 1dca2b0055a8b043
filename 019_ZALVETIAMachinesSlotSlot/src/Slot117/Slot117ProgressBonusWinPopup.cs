/*
 * Extends the base win popup's parameters by filling two shade text nodes, one with the
 * progressive prize and one with the formula "pool X multiplier=prize". Base WithParams runs
 * first, and the popup returns itself for chaining.
 */
using ZALVETIA.Machines.Shared.Slot.Components.ProgressPanel.Popup.Win.V3;
using Evtero.Ext;
using Evtero.Utils;
using Evtero.Scene.V3;

namespace ZALVETIA.Machines.Slot.Slot.Slot117
{
  class Slot117ProgressBonusWinPopup : ProgressBonusWinPopup
  {
    private const string TOTALWIN_TEXT_SHADE = "totalwin_text_shade";
    private const string FORMULA_TEXT_SHADE = "formula_text_shade";

    public Slot117ProgressBonusWinPopup(ContainerNode node) : base(node)
    {
    }

    public override ProgressBonusWinPopup WithParams(double multiplier, double progressivePrize, double winAmount)
    {
      base.WithParams(multiplier, progressivePrize, winAmount);
      var prizeString = progressivePrize.ToCommaSeparatedString();
      BfSearch<BitmapTextNode>(TOTALWIN_TEXT_SHADE).TextRenderer.Text = prizeString;
      BfSearch<BitmapTextNode>(FORMULA_TEXT_SHADE).TextRenderer.Text
        ="" + winAmount.ToCommaSeparatedString() + " X " + multiplier + "=" + prizeString;
      return this;
    }
  }
}
