/*
 * Holds Diamond Santa settings: wild ids and icons, an upper icon order, the low icon pool, a big
 * wild mask and bonus icons.
 */
using System;
using System.Collections.Generic;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Slot.Slot104
{
    internal class DiamondSantaSlotParameters : DefaultGraphicsSlotParams, ICustomBonusGraphicsSlotParams
    {
        public int ExpandedWildId;
        public int ExpandengWildId;
        public int ExpandengWildIcon;
        public int ExpandengWildBigIcon;
        public List<int> UpperIconsOrder;
        public List<int> LowIcons;
        public int BigWildMask;
        public List<int> BonusIcons { get; set; }

        /// <summary>
        /// Picks one LowIcons entry at random with equal chance. With an empty list, Next(0)
        /// returns 0 and the indexer throws.
        /// </summary>
        public int RandomLowIcon
        {
            get { return LowIcons[new Random().Next(LowIcons.Count)]; }
        }
    }
}
