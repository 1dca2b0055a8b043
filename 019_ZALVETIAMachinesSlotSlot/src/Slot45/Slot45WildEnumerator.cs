using System.Collections.Generic;
using System.Linq;
using ReelsEngine;

namespace ZALVETIA.Machines.Slot.Slot.Slot45
{
    public class Slot45WildEnumerator : IWildEnumerator
    {
        /// <summary>
        /// Kept between calls and reset on the first reel holding a doubled wild. Calls must go reel
        /// by reel from there: an odd count is a left half, an even count a right half.
        /// </summary>
        private int WildCounter;

        /// <summary>
        /// Double-width wilds. A matched pair becomes icon + 2 on the left reel and -1 on the right
        /// reel.
        /// </summary>
        private readonly List<int> DoubledIcons = new List<int>{13, 14};


        public Slot45WildEnumerator(int wildSize)
        {
            WildSize = wildSize;
        }

        public int WildSize { get; private set; }

        public int GetIconPosition(int lineIndex, int wildCount)
        {
            if (lineIndex < 1)
                return -(WildSize - wildCount);

            return WildSize - wildCount + 1;
        }

        public int GetIconIndex(int icon, int reelIndex, List<List<int>> viewReels)
        {
            if (DoubledIcons.Contains(icon))
            {
                if (!viewReels.Take(reelIndex).Any(r => r.Exists(p => DoubledIcons.Contains(p))))
                    WildCounter = 0;

                WildCounter++;

                // A pair counts only if both reels hold the same number of doubled icons, so a
                // pair cut at the reel edge is not joined.
                var multiplierIconsForReel = viewReels[reelIndex].FindAll(p => DoubledIcons.Contains(p));

                //если это первые 2 иконки
                //получаем позицию вайлда
                var iconInd = viewReels[reelIndex].FindIndex(p => p == icon);


                if (reelIndex < viewReels.Count -1 && WildCounter % 2 > 0)
                {
                    //берем следующий ряд
                    var nexMultiplierIconsForReel = viewReels[reelIndex + 1].FindAll(p => DoubledIcons.Contains(p));
                    var nextReelIcon = nexMultiplierIconsForReel.FirstOrDefault();
                    var nextIconInd = viewReels[reelIndex + 1].FindIndex(p => p == nextReelIcon);
                    //если икона удвоена 
                    //и совпадают позиции вайлдов
                    //и не сломана удвоенность из-за обрубки
                    if (DoubledIcons.Contains(nextReelIcon) && iconInd == nextIconInd && 
                        multiplierIconsForReel.Count == nexMultiplierIconsForReel.Count)
                    {
                        // For example, 13 becomes 15, the left half of the wide symbol.
                        return icon + 2;
                    }
                }

                if (reelIndex > 0 && WildCounter % 2 == 0)
                {
                    //берем предыдущий ряд
                    var prevMultiplierIconsForReel = viewReels[reelIndex - 1].FindAll(p => DoubledIcons.Contains(p));
                    var prevReelIcon = prevMultiplierIconsForReel.FirstOrDefault();
                    var prevIconInd = viewReels[reelIndex - 1].FindIndex(p => p == prevReelIcon);
                    if (DoubledIcons.Contains(prevMultiplierIconsForReel.FirstOrDefault()) && iconInd == prevIconInd &&
                        multiplierIconsForReel.Count == prevMultiplierIconsForReel.Count)
                    {
                        // -1 marks the right half, which the left half's symbol already covers.
                        return -1;
                    }
                }
            }
            return icon;
        }
    }
}
