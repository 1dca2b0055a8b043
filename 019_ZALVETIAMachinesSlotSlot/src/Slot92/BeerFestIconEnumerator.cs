/*
 * Icon enumerator that adjusts tape values before the reels show them. GetNext converts any long
 * icon index to its long-icon form through LongIconLineUtils. SetWinTapes rewrites one reel's win
 * tapes in a single pass before handing them to the base enumerator. The long icon index list is
 * taken once from the constructor's descriptors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Core.Icons;
using ZALVETIA.Machines.Slot.LongIcons;
using ReelsEngine;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Slot.Slot92
{
    internal class BeerFestIconEnumerator : LongIconEnumerator
    {
        private readonly List<int> _longIconIndexes;
        private readonly Random _random = new Random();

        public BeerFestIconEnumerator(int reelCount, int lineCount, List<IconDescr> longIcons) : base(reelCount, lineCount, longIcons)
        {
            _longIconIndexes = longIcons.Select(icon => icon.IconIndex).ToList();
        }

        public override int GetNext(int reelIndex, uint enumerationIndex)
        {
            int winPretender = base.GetNext(reelIndex, enumerationIndex);

            if (_longIconIndexes.Contains(winPretender))
            {
                winPretender = LongIconLineUtils.GetLongIconIndex(winPretender);
            }

            return winPretender;
        }

        public override void SetWinTapes(int reel, IEnumerable<int> tapes)
        {
            int[] winTapes = tapes.ToArray();

            for (int i = 0; i < winTapes.Length; i++)
            {
                int tape = winTapes[i];

                // Checked in order: the Item2 values of the random and cloning wilds become their
                // Item1 partners, so 27 becomes 7 and 14 becomes 4.
                if (tape == BeerFestConstants.RANDOM_WILD_ICONS.Item2)
                {
                    winTapes[i] = BeerFestConstants.RANDOM_WILD_ICONS.Item1;
                }
                else if (tape == BeerFestConstants.CLONING_WILD_ICONS.Item2)
                {
                    winTapes[i] = BeerFestConstants.CLONING_WILD_ICONS.Item1;
                }
                else
                {
                    // Any other value above 15 is swapped for a random pick among the ordinary
                    // icons 8 to 12.
                    if (tape > BeerFestConstants.MAX_ICON_INDEX && tape != BeerFestConstants.RANDOM_WILD_ICONS.Item2)
                    {
                        int winIndex = _random.Next(0, BeerFestConstants.ORDINARY_ICONS_INDEXES.Count);
                        winTapes[i] = BeerFestConstants.ORDINARY_ICONS_INDEXES[winIndex];
                    }

                    // Tests the original tape against the already rewritten previous entry and the
                    // not yet rewritten next one. Example: tapes 8, 13, 13, 13 give 8, 13, -1, 13,
                    // because the second-to-last 13 sits between two 13s and differs from the
                    // first entry.
                    if (_longIconIndexes.Contains(tape)
                        && i == winTapes.Length - 2
                        && tape == winTapes[i + 1]
                        && tape == winTapes[i - 1]
                        && tape != winTapes[0])
                    {
                        winTapes[i] = -1;
                    }
                }
            }

            base.SetWinTapes(reel, winTapes);
        }
    }
}
