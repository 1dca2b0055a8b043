/*
 * Holds one SlotBehaviorDescription per game situation, each null until set. Because the factory
 * matches by reference, only the predefined static instances registered there are found.
 */
namespace ReelsEngine.BaseGame.SlotBehavior
{
    public class SlotBehaviorDescriptionProvider
    {
        public SlotBehaviorDescription RegularSpinBehaviorDescription { get; set; }
        public SlotBehaviorDescription FreeSpinBehaviorDescription { get; set; }
        public SlotBehaviorDescription ReSpinBehaviorDescription { get; set; }
        public SlotBehaviorDescription AutoSpinBehaviorDescription { get; set; }
        public SlotBehaviorDescription ScatterBehaviorDescription { get; set; }
        public SlotBehaviorDescription BonusBehaviorDescription { get; set; }
    }
}
