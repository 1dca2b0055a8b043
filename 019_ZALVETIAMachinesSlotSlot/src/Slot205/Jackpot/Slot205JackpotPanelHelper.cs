/*
 * Sets the jackpot panel for this slot to four jackpots.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot205.Jackpot
{
    using ZALVETIA.Machines.Slot.Slot.Slot197.Jackpot;

    public class Slot205JackpotPanelHelper : Slot197JackpotPanelHelper
    {
        public override int JackpotsCount => 4;
    }
}
