/*
 * Wraps the long-icon enumerator so that long icons (the scatter and icons 3 to 5) are drawn with
 * their long drawable, while the cells they cover are blanked (-1) or given random ordinary icons.
 * GetNext filters the icons as the reels spin. SetWinTapes records, for each reel, how many cells
 * above the stop a long win needs hidden. SetMappedWinIndex uses that count once the last line is
 * mapped. Drawing goes through the SymbolPlacementSystem that the reel engine assigns in
 * Initialize, so that assignment must come before any win is mapped.
 */
using System.Collections.Generic;
using System.Linq;

using ReelsEngine;
using ReelsEngine.Systems;

using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Core.Icons;
using ZALVETIA.Machines.Slot.LongIcons;

namespace ZALVETIA.Machines.Slot.Slot.Slot90
{
    class MermaidFantasyIconEnumerator : LongIconEnumerator, ISymbolPlacementSystemAware
    {
        private readonly int _offset;
        private readonly List<int> _longIconIndexes;
        private readonly int[] _longWinPositions;

        public MermaidFantasyIconEnumerator(int reelCount, int lineCount, List<IconDescr> longIcons, int offset)
            : base(reelCount, lineCount, longIcons)
        {
            // OffSet 5 from the slot params gives 6. SetMappedWinIndex then rewrites the five
            // cells above the stop, and girl win positions are counted down from this value.
            _offset = offset + 1;
            _longIconIndexes = longIcons.Select(icon => icon.IconIndex).ToList();
            _longWinPositions = new int[reelCount];
        }

        /// <summary>
        /// Returns true when index lies in a long icon's drawable range, which runs from its
        /// GetLongIconIndex value up to Length - 1 above it. The scatter, with length 2, covers two
        /// values.
        /// </summary>
        private bool ValidateIconIndex(int index)
        {
            foreach (var longIcon in longIcons)
            {
                for (var i = 0; i < longIcon.Length; i++)
                {
                    if(LongIconLineUtils.GetLongIconIndex(longIcon.IconIndex) + i == index)
                        return true;
                }
            }

            return false;
        }

        public override int GetNext(int reelIndex, uint enumerationIndex)
        {
            var index = base.GetNext(reelIndex, enumerationIndex);

            // Base indices of long icons are swapped for their long-icon drawable.
            if (_longIconIndexes.Contains(index))
                index = index.GetLongIconIndex();

            // For the scatter's long drawable, a scatter in the next cell makes this cell blank
            // (-1). Otherwise, at index 0, or when the previous cell is not a scatter, a blank or
            // the value just after the scatter drawable, an ordinary icon replaces it. Any other
            // case falls through and passes the range check below, because the drawable lies
            // inside the scatter's range.
            if (index == 1.GetLongIconIndex())
            {
                var nextIndex = base.GetNext(reelIndex, enumerationIndex + 1);
                if (nextIndex.GetLongIconIndex() == index || nextIndex == 1)
                    return -1;
                if (enumerationIndex > 0)
                {
                    var prevIndex = base.GetNext(reelIndex, enumerationIndex - 1);
                    if (prevIndex != 1 && prevIndex != -1 && prevIndex != 1.GetLongIconIndex() + 1)
                        return MermaidFantasyUtils.GetRandomIndex();
                }
                else
                    return MermaidFantasyUtils.GetRandomIndex();
            }
            // Indices up to MAX_ICON_INDEX (25), or inside a long icon's range, are kept; anything
            // else becomes a random ordinary icon from 6 to 14.
            index = index<=MermaidFantasyConstats.MAX_ICON_INDEX || ValidateIconIndex(index) ? index : MermaidFantasyUtils.GetRandomIndex();
            return index;
        }

        /// <summary>
        /// Works on a copy of the tapes. Free-spin wilds become ordinary wilds. Then every run of
        /// scatters, or of girl icons on reels 3 to 5, keeps its first cell and has the rest
        /// blanked to -1 before the base call.
        /// </summary>
        public override void SetWinTapes(int reel, IEnumerable<int> tapes)
        {
            _longWinPositions[reel] = 0;

            List<int> tapesList = tapes.ToList();

            for (var i = 0; i < tapesList.Count; i++)
            {
                if (tapesList[i] == MermaidFantasyConstats.FRESPINS_WILD_INDEX)
                    tapesList[i] = MermaidFantasyConstats.ORDINARY_WILD_INDEX;
            }

            for (var i = 0; i < tapesList.Count; i++)
            {
                var tape = tapesList[i];
                if (
                    (MermaidFantasyConstats.GIRL_INDEXES.Contains(tape) && !MermaidFantasyConstats.SHORT_REELS.Contains(reel)) || 
                    tape == MermaidFantasyConstats.SCATTER_INDEX)
                {
                    // Only the head of a run acts here; the cells after it are already -1 by the
                    // time the loop reaches them.
                    if (i == 0 || tapesList[i - 1] != tape)
                    {
                        var nextIndex = i + 1;
                        while (nextIndex < tapesList.Count && tapesList[nextIndex] == tape)
                        {
                            tapesList[nextIndex] = -1;
                            ++nextIndex;
                        }

                        if (tape == MermaidFantasyConstats.SCATTER_INDEX)
                        {
                            // A scatter run counts only if it reaches the last tape, and then one
                            // cell is marked to be hidden.
                            if (nextIndex == tapesList.Count)
                                _longWinPositions[reel] = MermaidFantasyConstats.SCATTER_INDEX;
                        }
                        else
                        {
                            // A run of length n leaves _offset - n: a girl run of 4 starting at i
                            // = 3 and reaching the end gives 6 - 4 = 2. A later run on the same
                            // reel overwrites this value.
                            _longWinPositions[reel] = _offset - (nextIndex - i);
                        }

                    }
                }

            }

            base.SetWinTapes(reel, tapesList);
        }

        /// <summary>
        /// Lines at or beyond lineCount are ignored. Once the last line is mapped, the five
        /// enumeration indices above it are redrawn. Long-icon base indices get their long
        /// drawable. Other values under 100 are hidden within _longWinPositions[reel] steps and
        /// randomised beyond that. With a value of 2, steps 1 and 2 are hidden and steps 3 to 5 get
        /// ordinary icons. Values of 100 or more are left as drawn.
        /// </summary>
        public override void SetMappedWinIndex(int reel, int line, uint enumerationId)
        {
            if (line >= lineCount)
                return;
            base.SetMappedWinIndex(reel, line, enumerationId);

            if (line + 1 == lineCount)
            {
                for (int i = -1; i > -_offset; i--)
                {
                    uint index = (uint)(enumerationId + i);
                    int icon = base.GetNext(reel, index);

                    if (_longIconIndexes.Contains(icon))
                    {
                        SymbolPlacementSystem.SetDrawableId(icon.GetLongIconIndex(), reel, index);
                    }
                    if (!_longIconIndexes.Contains(icon) && icon < 100)
                    {
                        if(_longWinPositions[reel] + 1 > -i)
                            SymbolPlacementSystem.SetDrawableId(-1, reel, index);
                        else
                            SymbolPlacementSystem.SetDrawableId(MermaidFantasyUtils.GetRandomIndex(), reel, index);
                    }
                }
            }
        }

        /// <summary>
        /// Assigned by MermaidFantasyReelEngine.Initialize; SetMappedWinIndex dereferences it.
        /// </summary>
        public SymbolPlacementSystem SymbolPlacementSystem { get; set; }
    }
}
