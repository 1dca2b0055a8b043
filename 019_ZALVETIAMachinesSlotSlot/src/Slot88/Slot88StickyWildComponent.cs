using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Slot.Slot88
{
    /// <summary>
    /// Machine 88's sticky wilds, which 115's builder gives its own sticky wild icon: the framework's
    /// sticky wild component over that icon (the cells an answer keeps that show it are covered until an answer keeps none).
    /// </summary>
    internal class Slot88StickyWildComponent : StickyWildComponent
    {
        public Slot88StickyWildComponent(int stickyWildId)
            : base(stickyWildId)
        {
        }
    }
}
