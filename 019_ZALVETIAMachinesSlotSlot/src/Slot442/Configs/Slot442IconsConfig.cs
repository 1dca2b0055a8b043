/*
 * Holds the game's icon ids from the IconsConfig section: single ids for special icons such as the
 * empty, credit and upgrade icons, plus lists that group ids by role.
 */
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.Configs
{
    public class Slot442IconsConfig
    {
        public int EmptyIconId { get; set; }
        public int TallWildSymbol { get; set; }
        public int NoIcon { get; set; }
        public int CreditIcon { get; set; }
        public int UpgradeIcon { get; set; }
        /// <summary>
        /// None of these lists has an initializer, so each one stays null unless something assigns
        /// it.
        /// </summary>
        public List<int> WildIcons { get; set; }
        public List<int> RegularIcons { get; set; }
        public List<int> LowIcons { get; set; }
	    public List<int> MediumIcons { get; set; }
        public List<int> HighIcons { get; set; }
        public List<int> FreeSpinSymbols { get; set; }
        public List<int> ScatterIcons { get; set; }
        public List<int> PriorityIconIds { get; set; }
        public List<int> CreditIcons { get; set; }
        public List<int> UpgradeIcons { get; set; }
        public List<int> RespinPlusIcons { get; set; }
		
        /// <summary>
        /// These are kept apart from the CreditIcons and UpgradeIcons lists above.
        /// </summary>
        public List<int> FakeCreditIcons { get; set; }
        public List<int> FakeUpgradeIcons { get; set; }
    }
}
