/*
 * Holds the parameters of the Slot102 machine. These are the bonus icons, the secret-symbol
 * settings read by SecretSymbolIconEnumerator and the secret animation classes, and plain public
 * lists of icon ids for the sticky, plus-one, gold Santa, upper static and low icons.
 */
using System;
using System.Collections.Generic;
using ZALVETIA.Machines.Slot.ReelEngineExtentions;
using ZALVETIA.Machines.Slot.SlotCommon;
using ReelsEngine;

namespace ZALVETIA.Machines.Slot.Slot.Slot102
{
    internal class MoonlightSantaSlotParameters : DefaultGraphicsSlotParams, ICustomBonusGraphicsSlotParams, ISecretSymbolSlotParameters
    {
        public List<int> BonusIcons { get; set; }
        public int SecretIconId { get; set; }
        public int SecretIconsEntry { get; set; }
        public int SecretIconsOffset { get; set; }
        public float SubstituteDelay { get; set; }
        public Func<int, int> SecretToIcon { get; set; }

        public int StickyIconId;
        public List<int> PlusOneIcons;
        public List<int> GoldSantaIcons;
        public List<int> UpperStaticIcons;
        public List<int> LowIcons;
        
        public override IIconEnumerator CreateIconEnumerator()
        {
            // Wraps the default enumerator so that secret ids are replaced before the reels show
            // them.
            return new SecretSymbolIconEnumerator(base.CreateIconEnumerator(), this);
        }
    }
}
