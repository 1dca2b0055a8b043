/*
 * Scatter icon ids, colour names and icon groupings, filled from the "ScatterConfig" JSON section
 * by Slot451MainConfig.Load.
 */
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.Configs
{
    public class Slot451ScatterConfig
    {
        /// <summary>
        /// These three constants are the only values fixed in code. Every property below has no
        /// initializer, so collections stay null and ids stay 0 unless the JSON supplies them.
        /// </summary>
        public const string Blue = "blue";
        public const string Red = "red";
        public const string Yellow = "yellow";
        
        public int BlueScatId { get; set; }

        public int BlueScatWithMultId { get; set; }

        public int RedScatId { get; set; }

        public int GoldScatId { get; set; }

        public int MysteryIcon { get; set; }

        public int JackpotIcon { get; set; }

        public int FlyDelay { get; set; }

        public IList<int> BgScatIcons { get; set; }

        public IList<int> ScatIcons { get; set; }

        public IDictionary<string, int> ScatIconsByColor { get; set; }
        
        public IDictionary<int, string> ScatColorsById { get; set; }

        public IDictionary<int, string> BowlsTagByIconId { get; set; }
    }
}
