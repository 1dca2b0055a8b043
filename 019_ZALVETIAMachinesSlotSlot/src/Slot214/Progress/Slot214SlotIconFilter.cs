using ReelsEngine.BaseGame;

namespace ZALVETIA.Machines.Slot.Slot.Slot214.Progress
{
    /// <summary>The icons on one of machine 214's slots: those on its reels of the view (its progress panels count them).</summary>
    internal class Slot214SlotIconFilter : IIconFilter
    {
        private readonly int _slotId;

        public Slot214SlotIconFilter(int slotId)
        {
            _slotId = slotId;
        }

        public bool Check(IconIndex icon)
        {
            return icon.Reel / Slot214SlotParams.SlotColumnsCount == _slotId;
        }
    }
}
