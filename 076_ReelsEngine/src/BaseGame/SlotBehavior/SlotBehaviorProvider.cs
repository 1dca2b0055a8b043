/*
 * Settable slots holding one ISlotBehavior per game situation, each null until assigned.
 * SlotBehaviorFactory.CreateBehavior returns shared instances of that type.
 */
namespace ReelsEngine.BaseGame.SlotBehavior
{
    public class SlotBehaviorProvider
    {
        public ISlotBehavior RegularSpinBehavior { get; set; }
        public ISlotBehavior FreeSpinBehavior { get; set; }
        public ISlotBehavior ReSpinBehavior { get; set; }
        public ISlotBehavior AutoSpinBehavior { get; set; }
        public ISlotBehavior ScatterBehavior { get; set; }
        public ISlotBehavior BonusBehavior { get; set; }
    }
}
