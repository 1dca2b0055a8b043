/*
 * Holds the machine's icon ids by role. The single ids default to 0. Each list starts empty, so
 * reading one never meets null unless it is set to null.
 */
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot367.Configs
{
    /// <summary>The machine's icons by their role, from its config.</summary>
    public class Slot367IconsConfig
    {
        public int EmptyIconId { get; set; }

        public int RespinEmptyIconId { get; set; }

        public int RespinCashIconId { get; set; }

        public List<int> RegularIcons { get; set; } = new List<int>();

        public List<int> HighIcons { get; set; } = new List<int>();

        public List<int> WildIcons { get; set; } = new List<int>();

        public List<int> FreeSpinsIcons { get; set; } = new List<int>();

        /// <summary>
        /// A list of cash icons, separate from the single RespinCashIconId used on the re-spin
        /// board.
        /// </summary>
        public List<int> CashIconIds { get; set; } = new List<int>();
    }
}
