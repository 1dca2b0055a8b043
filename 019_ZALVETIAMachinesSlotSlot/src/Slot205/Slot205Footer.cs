/*
 * Footer that shows the free spins amount in place of the win during free spins and can show a
 * stored average bet in place of the total bet. The stored value is set from outside through
 * SetAverageBet, and it takes effect on the next SetTotalBet call.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot205;

using System.Diagnostics.CodeAnalysis;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Slot.Slot.Slot144;
using Evtero.Scene.V3.Widgets;
using Slots.Common;
using static ZALVETIA.Machines.StringFormater;

[SuppressMessage("Usage", "CA2213", Justification = "Singleton scene objects in use. Every new scene object will be held forever in memory.")]
internal class Slot205Footer : Slot144Footer
{
    /// <summary>
    /// A value of zero or below means no average bet is active.
    /// </summary>
    private double _averageBet;

    public Slot205Footer(bool autoSpinEnabled, IEventAggregator eventAggregator)
        : base(autoSpinEnabled, eventAggregator)
    {
    }

    public override void SetWin(long win, double freeSpinsAmount = 0)
    {
        this.SetActiveFreeSpinsTexts(this.IsFreeSpins);
        this.SlotFooter.WinText.TextRenderer.Text =
            StringFormater.StringSeparatedByCommaFromNumber(this.IsFreeSpins ? freeSpinsAmount : win);
        Utils.FixTextScale(this.SlotFooter.WinText);
    }

    public override void SetTotalBet(long totalBet)
    {
        // For example, with _averageBet 0 the passed totalBet is shown, and with _averageBet 50
        // the value 50 is shown whatever totalBet is.
        var totalFeatureBet = this._averageBet > 0 ? this._averageBet : totalBet;
        this.SlotFooter.TotalBetText.TextRenderer.Text =
            StringFormater.StringSeparatedByCommaFromNumber(totalFeatureBet);
    }

    public void SetAverageBet(double averageBet) => this._averageBet = averageBet;
}
