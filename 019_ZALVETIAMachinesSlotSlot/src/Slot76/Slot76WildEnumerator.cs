/*
 * Locates wild blocks on a reel and chooses the animation index for each wild. GetPosition finds
 * the top row of the contiguous run containing a cell, GetIconPosition exposes that row, and
 * GetIconIndex uses it to pair doubled icons on neighbouring reels. Pairing applies only while the
 * footer reports free spins, and the footer is fetched through the delegate on every check.
 */
using ReelsEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Slot.Footer;

namespace ZALVETIA.Machines.Slot.Slot.Slot76
{
    internal class Slot76WildEnumerator : IWildEnumerator
    {
        private readonly Func<FooterComponent> _footerComponent;

        public Slot76WildEnumerator(int wildSize, List<int> doubledIcons, Func<FooterComponent> footerComponent)
        {
            WildSize = wildSize;
            _doubledIcons = doubledIcons;
            _footerComponent = footerComponent;
        }

        public int WildSize { get; private set; }

        /// <summary>
        /// NA means the icon is not at the requested row. The public methods turn it into -WildSize
        /// or into the plain icon.
        /// </summary>
        private const int NA = Int32.MinValue;
        private readonly List<int> _doubledIcons;

        public int GetIconPosition(int lineIndex, int wildCount)
        {
            return lineIndex;
        }

        public int GetIconIndex(int icon, int reelIndex, List<List<int>> viewReels)
        {
            return GetIconIndex(icon, reelIndex, 0, viewReels);
        }

        public int GetIconPosition(int icon, int reel, int line, List<List<int>> viewReels)
        {
            var position = GetPosition(icon, line, viewReels[reel]);

            return position != NA ? position : -WildSize;
        }

        /// <summary>
        /// For doubled icons during free spins, this counts consecutive earlier reels where the
        /// alternating icon sits at the same position. An even count with a matching next reel
        /// returns icon + 2, an odd count returns -1, and anything else returns the icon. Example
        /// with doubled list [10, 11] and 10 and 11 at one position on reels 0 and 1: reel 0 gives
        /// 12, and reel 1 gives -1.
        /// </summary>
        public int GetIconIndex(int icon, int reel, int line, List<List<int>> viewReels)
        {
            if (IsDoubleIcon(icon))
            {
                var position = GetPosition(icon, line, viewReels[reel]);
                if (position == NA)
                    return icon;
                var previousSize = 0;

                for (int i = reel - 1, index = GetAlternatingIcon(icon);
                     i >= 0;
                     --i, index = GetAlternatingIcon(index))
                {
                    if (GetPosition(index, line, viewReels[i]) != position)
                        break;

                    ++previousSize;
                }

                var isSameNextIcon = reel < viewReels.Count - 1 && GetPosition(GetAlternatingIcon(icon), line, viewReels[reel + 1]) == position;

                if (previousSize % 2 == 0 && isSameNextIcon)
                    return icon + 2;

                if (previousSize % 2 > 0)
                    return -1;
            }

            return icon;
        }

        /// <summary>
        /// Cycles through the doubled list, wrapping to the first icon after the last. An icon not
        /// in the list gives NA, which ends the neighbour scan in GetIconIndex.
        /// </summary>
        private int GetAlternatingIcon(int icon)
        {
            var index = _doubledIcons.IndexOf(icon);

            return index >= 0 ? _doubledIcons[(index + 1) % _doubledIcons.Count] : NA;
        }

        /// <summary>
        /// The row is clamped into the reel first. A fully wild reel gives 0 for rows 0 and 1 and
        /// WildSize from row 2 on. Otherwise the run around the row is measured: a run whose top
        /// row is 1 or more returns that row, and one starting at row 0 returns its length minus
        /// WildSize. For example, [W, W, A] with WildSize 3 gives -1.
        /// </summary>
        private int GetPosition(int icon, int line, IReadOnlyList<int> viewReel)
        {
            line = Math.Max(line, 0);
            line = Math.Min(line, viewReel.Count - 1);

            if (viewReel.All(x => x == icon))
            {
                if (line >= 2)
                    return WildSize;

                return 0;
            }

            if (viewReel[line] == icon)
            {
                var topLine = line;
                var bottomLine = line;

                for (var i = bottomLine + 1; i < viewReel.Count && viewReel[i] == icon; ++i)
                    bottomLine = i;
                for (var i = topLine - 1; i >= 0 && viewReel[i] == icon; --i)
                    topLine = i;

                var wildCount = bottomLine - topLine + 1;
                var position = topLine;

                if (position >= 1)
                    return position;

                return wildCount - WildSize;
            }

            return NA;
        }

        protected bool IsDoubleIcon(int icon)
        {
            return _footerComponent().Footer.IsFreeSpins && _doubledIcons.Contains(icon);
        }
    }
}
