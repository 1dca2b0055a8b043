/*
 * After the base preparation, free spins are given the same reel strips as regular spins.
 */
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Slot.Slot90
{
    class MermaidFantasyEnumeratorComponent : GameConfigIconEnumeratorComponent
    {
        protected override void PrepareReels()
        {
            base.PrepareReels();
            _freeSpinReels = _regularSpinReels;
        }
    }
}
