/*
 * Pairs a spin mode with a wild mode and predefines nine shared instances of that pairing. The
 * class overrides neither Equals nor GetHashCode, so dictionaries such as SlotBehaviorFactory's
 * match these instances by reference. A new instance with equal property values is a different key
 * and is not found.
 */
namespace ReelsEngine.BaseGame.SlotBehavior
{
    public class SlotBehaviorDescription
    {
        public SpinBehaviorMode SpinBehavior { get; set; }
        public WildBehaviorMode WildBehavior { get; set; }

        /// <summary>
        /// The factory registers no behavior for this instance or for FreeSpinNormalWild, so
        /// CreateBehavior throws NotSupportedException for either.
        /// </summary>
        public static SlotBehaviorDescription RegularSpinNormalWild = new SlotBehaviorDescription()
        {
            SpinBehavior = SpinBehaviorMode.Regular,
            WildBehavior = WildBehaviorMode.NormalWild
        };

        public static SlotBehaviorDescription RegularSpinExpandingWild = new SlotBehaviorDescription()
        {
            SpinBehavior = SpinBehaviorMode.Regular,
            WildBehavior = WildBehaviorMode.ExpandingWild
        };

        public static SlotBehaviorDescription FreeSpinNormalWild = new SlotBehaviorDescription()
        {
            SpinBehavior = SpinBehaviorMode.Free,
            WildBehavior = WildBehaviorMode.NormalWild
        };

        public static SlotBehaviorDescription FreeSpinExpandingWild = new SlotBehaviorDescription()
        {
            SpinBehavior = SpinBehaviorMode.Free,
            WildBehavior = WildBehaviorMode.ExpandingWild
        };

        public static SlotBehaviorDescription ReSpinNormalWild = new SlotBehaviorDescription()
        {
            SpinBehavior = SpinBehaviorMode.ReSpin,
            WildBehavior = WildBehaviorMode.NormalWild
        };

        public static SlotBehaviorDescription ReSpinExpandingWild = new SlotBehaviorDescription()
        {
            SpinBehavior = SpinBehaviorMode.ReSpin,
            WildBehavior = WildBehaviorMode.ExpandingWild
        };

        /// <summary>
        /// Has the same SpinBehavior and WildBehavior values as FreeSpinExpandingWild but is a
        /// distinct key. The factory maps it to its own behavior, which uses the auto-spin line
        /// animation instead of the free-spin one.
        /// </summary>
        public static SlotBehaviorDescription AutoSpinExpandingWild = new SlotBehaviorDescription()
        {
            SpinBehavior =SpinBehaviorMode.Free,
            WildBehavior =  WildBehaviorMode.ExpandingWild
        };

        public static SlotBehaviorDescription Scatter = new SlotBehaviorDescription()
        {
            SpinBehavior = SpinBehaviorMode.Scatter,
            WildBehavior = WildBehaviorMode.NormalWild
        };

        public static SlotBehaviorDescription Bonus = new SlotBehaviorDescription()
        {
            SpinBehavior = SpinBehaviorMode.Bonus,
            WildBehavior = WildBehaviorMode.NormalWild
        };
    }
}
