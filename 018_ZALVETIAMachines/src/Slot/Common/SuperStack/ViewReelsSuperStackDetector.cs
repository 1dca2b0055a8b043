/*
 * Searches the visible reels of a spin response for the largest rectangle filled by one icon,
 * where wild icons may fill cells, and reports it as a SuperStackDescription. GetSuperStack tries
 * sizes from the full reel area down to the minimal stack size and skips any size whose cell count
 * cannot beat the best found. For each position it asks StackIcon whether the block holds one
 * icon. The winning block goes to Describe, which lists its cells and every matching cell
 * elsewhere.
 */
using System.Collections.Generic;
using System.Linq;
using Evtero;
using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines.Slot.Actions.NoWinLines;

namespace ZALVETIA.Machines.Slot.Common.SuperStack
{
    /// <summary>
    /// Finds the largest block of one icon on the reels a response shows (viewReels[reel][row]), at least the
    /// minimal stack's size and inside the reel area; wilds stand for the icon but make no stack alone. The icons of
    /// the stack's kind outside it are its additional icons.
    /// </summary>
    public class ViewReelsSuperStackDetector : BaseStackDetector
    {
        private readonly Size _minStackSize;
        private readonly Size _reelAreaSize;
        private readonly ICollection<int> _wildIcons;

        public ViewReelsSuperStackDetector(Size minStackSize, Size reelAreaSize, ICollection<int> wildIcons)
        {
            _minStackSize = minStackSize;
            _reelAreaSize = reelAreaSize;
            // A null wild set becomes empty, so then no cell counts as wild.
            _wildIcons = wildIcons ?? new List<int>();
        }

        public override SuperStackDescription GetSuperStack(SpinResponse response)
        {
            var reels = response?.ViewReels;
            var result = new SuperStackDescription();
            // A missing response or missing view reels gives a description without icons, so
            // IsValid is false.
            if (reels == null)
            {
                return result;
            }

            var reelCount = System.Math.Min(_reelAreaSize.Width, reels.Count);
            // Ragged reels are cut to the shortest of the counted reels, so every index below
            // rowCount exists. With no reels, DefaultIfEmpty keeps Min from throwing and gives 0,
            // so the loops do not run.
            var rowCount = reels.Take(reelCount).Select(r => r.Count).DefaultIfEmpty(0).Min();
            rowCount = System.Math.Min(_reelAreaSize.Height, rowCount);
            var best = 0;
            // Wider sizes come first, so among equal areas the wider block wins. On 5 reels by 3
            // rows with a 2 by 2 minimum, a 3 by 2 block (6 cells) is found before 2 by 3, which
            // is then skipped because 6 is not above 6.
            for (var width = reelCount; width >= _minStackSize.Width; width--)
            for (var height = rowCount; height >= _minStackSize.Height; height--)
            {
                if (width * height <= best)
                {
                    continue;
                }
                for (var reel = 0; reel + width <= reelCount; reel++)
                for (var row = 0; row + height <= rowCount; row++)
                {
                    var icon = StackIcon(reels, reel, row, width, height);
                    // The recheck keeps the first position found at a size, so later positions of
                    // the same size cannot replace it.
                    if (icon.HasValue && width * height > best)
                    {
                        best = width * height;
                        result = Describe(reels, reelCount, rowCount, icon.Value, reel, row, width, height);
                    }
                }
            }
            return result;
        }

        /// <summary>The icon the block is made of: all its cells that icon or wild, one at least not wild.</summary>
        private int? StackIcon(List<List<int>> reels, int reel, int row, int width, int height)
        {
            int? icon = null;
            for (var x = reel; x < reel + width; x++)
            for (var y = row; y < row + height; y++)
            {
                var cell = reels[x][y];
                if (_wildIcons.Contains(cell))
                {
                    continue;
                }
                if (icon.HasValue && icon.Value != cell)
                {
                    return null;
                }
                icon = cell;
            }
            return icon;
        }

        private static SuperStackDescription Describe(List<List<int>> reels, int reelCount, int rowCount, int icon,
            int reel, int row, int width, int height)
        {
            var description = new SuperStackDescription
            {
                IconId = icon,
                Position = new Point(reel, row),
                Size = new Size(width, height)
            };
            for (var x = 0; x < reelCount; x++)
            for (var y = 0; y < rowCount; y++)
            {
                // OrdinalNumber counts row by row: with 5 reels, reel 2 row 1 gives 1*5+2 = 7.
                var info = new IconInfo { IconId = reels[x][y], ReelId = x, RowId = y, OrdinalNumber = y * reelCount + x };
                if (x >= reel && x < reel + width && y >= row && y < row + height)
                {
                    description.StackIcons.Add(info);
                }
                else if (reels[x][y] == icon)
                {
                    // Outside the block only cells equal to the icon itself are added and wilds
                    // there are left out, while the block's own list holds its wilds too.
                    description.AdditionalIcons.Add(info);
                }
            }
            return description;
        }
    }
}
