using ZALVETIA.Machines.Slot.CheatArea;

namespace ZALVETIA.Machines.Slot.Slot.Slot199.Components
{
    /// <summary>
    /// The cheat area over the reels of a multi-engine slot, in the icons holder of the given engine (the first by default).
    /// </summary>
    internal class Slot199ReelsTouchAreaComponent : MultiEngineReelsTouchAreaComponent
    {
        public Slot199ReelsTouchAreaComponent(int cheatIconHolderIndex = 0) : base(cheatIconHolderIndex)
        {
        }
    }
}
