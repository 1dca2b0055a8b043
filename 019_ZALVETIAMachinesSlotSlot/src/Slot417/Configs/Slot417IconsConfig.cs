/*
 * Icon ids for this slot, read from the IconsConfig JSON section. MysteryIcon, CoinIcon, ScatIcon,
 * ExtraRespinIcon and BlankIcon are placeholder ids that the mystery icon provider returns or
 * compares against, and the lists are pools it picks random ids from.
 */
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot417.Configs
{
    /// <summary>
    /// Локальные данные для иконок из конфига
    /// </summary>
    public class Slot417IconsConfig
    {
        public int CoinIcon { get; set; }
        public int ScatIcon { get; set; }
        public int Joker { get; set; }
        public int BlankIcon { get; set; }
        public int MysteryIcon { get; set; }
        public int ExtraRespinIcon { get; set; }
        public List<int> WildIcons { get; set; }
        /// <summary>
        /// Merged with DimmedRegularIcons, without duplicates, whenever a dimmed regular icon is
        /// picked.
        /// </summary>
        public List<int> DimmedWildIcons { get; set; }
        
        public List<int> RegularIcons { get; set; }
        public List<int> DimmedRegularIcons { get; set; }
        
        public List<int> CoinIcons { get; set; }
        
        public List<int> CashIcons { get; set; }
        public List<int> DimmedCashIcons { get; set; }
        
        public List<int> JackpotIcons { get; set; }
        public List<int> DimmedJackpotIcons { get; set; }
        
        public List<int> ScatIcons { get; set; }
        public List<int> DimmedScatIcons { get; set; }
        
        public List<int> ExtraRespinIcons { get; set; }
        public List<int> PriorityIconIds { get; set; }
    }
}
