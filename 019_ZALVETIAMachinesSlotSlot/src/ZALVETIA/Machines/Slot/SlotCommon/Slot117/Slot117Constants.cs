using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.SlotCommon.Slot117
{
    /// <summary>
    /// Machine 117's icons that its files name: the wheel lady's ids on the middle reel (the special icons its state
    /// machine puts a low icon in place of on a spin without wins, drawn as icon 1), and its low icons.
    /// </summary>
    public static class Slot117Constants
    {
        public static readonly List<int> WOF_LADY_INDEXES = new List<int> { 14, 16 };

        /// <summary>The last five of its plain icons, 3 to 11 (an invented reading: no file names them).</summary>
        public static readonly int[] LOW_ICONS = { 7, 8, 9, 10, 11 };
    }
}
