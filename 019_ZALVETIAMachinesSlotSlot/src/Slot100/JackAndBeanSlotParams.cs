/*
 * Holds the fixed grid size and icon id settings for this slot, all assigned in the constructor,
 * and creates an icon enumerator that receives these params.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot100
{
    using System.Collections.Generic;
    using ZALVETIA.Machines.Slot.SlotCommon;
    using ContentSystem.Scenes;
    using ReelsEngine;

    internal class JackAndBeanSlotParams : SymbolIconsSlotParams, ICustomBonusGraphicsSlotParams
    {
        /// <summary>
        /// Get-only, so the constructor is the only place the list is assigned, though its contents
        /// can still be changed.
        /// </summary>
        public List<int> BonusIcons { get; }

        /// <summary>
        /// Drawable index written onto new respin icons and checked when deciding whether to show
        /// respin info.
        /// </summary>
        public int RespinWildId;
        public int RespinEmptyWildId;
        /// <summary>
        /// Icon id searched for in the spin result when respins begin.
        /// </summary>
        public int RespinIconId;
        public int RespinAnimId;
        public int RespinStaticOffset;

        public JackAndBeanSlotParams()
        {
            // A grid of 5 columns and 4 rows, also passed on to the icon enumerator.
            SlotColumns = 5;
            SlotRows = 4;
            LowIcons = new List<int> { 9, 10, 11, 12, 13 };
            SuperSymbols = new List<Symbol> { new Symbol(1, 2, 1), new Symbol(3, 2, 1) };
            RespinIconId = 2;
            RespinAnimId = 21;
            RespinEmptyWildId = 26;
            RespinWildId = 16;
            RespinStaticOffset = 5;
            BonusIcons = new List<int> { 6, 14, 15 };
            WildIcons = new List<IconDescr> { new IconDescr(0), new IconDescr(2), new IconDescr(17), new IconDescr(21) };
            SceneVersion = SceneVersion.V3;
            ShowFooterInMiniGame = false;
        }

        public override IIconEnumerator CreateIconEnumerator()
        {
            // Passes itself as the last argument so the enumerator can read the respin ids and
            // other settings.
            return new JackAndBeanIconEnumerator(SlotColumns, SlotRows, SuperSymbols, CorrectionFunc, this);
        }
    }
}
