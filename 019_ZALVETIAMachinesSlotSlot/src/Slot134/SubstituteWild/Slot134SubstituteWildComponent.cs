using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Slot.Slot134.SubstituteWild
{
    /// <summary>
    /// The substitute wild of machine 134's family: each stopped wild (icon 2, the wild of machine 177, which reuses
    /// it; no file gives 134's own) plays over its cell until the next request.
    /// </summary>
    public class Slot134SubstituteWildComponent : GameStateMachineSubstituteWildComponent
    {
        private const int WildIconId = 2;

        public Slot134SubstituteWildComponent() : base(WildIconId)
        {
        }
    }
}
