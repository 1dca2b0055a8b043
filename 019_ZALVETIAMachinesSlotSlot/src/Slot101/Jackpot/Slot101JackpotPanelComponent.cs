using ZALVETIA.Machines.Slot.Slot.Slot144;

namespace ZALVETIA.Machines.Slot.Slot.Slot101.Jackpot
{
    /// <summary>
    /// Machine 101's jackpot panel: 144's panel (its jackpots counted from the first progressive state, active out of
    /// free spins, dimmed in them, no reel icon of its own, a won jackpot's item then the shared jackpot popup) with four
    /// jackpots (invented); its jackpot icon is the slot's, <see cref="Slot101JackpotIconComponent"/>.
    /// </summary>
    internal class Slot101JackpotPanelComponent : Slot144JackpotComponent
    {
        public Slot101JackpotPanelComponent() : base(4)
        {
        }
    }
}
