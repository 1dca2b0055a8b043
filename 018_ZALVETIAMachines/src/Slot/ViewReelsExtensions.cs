using System;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Core.BaseGame;

namespace ZALVETIA.Machines.Slot
{
    /// <summary>
    /// Helpers on a reels' view (a list of columns of icon ids): turn rows into columns, find and
    /// replace icons, visit each cell, and make a view of a given size.
    /// </summary>
    public static class ViewReelsExtensions
    {
        private static readonly Random Random = new Random();

        /// <summary>A view reel by reel as its rows (the form an enumerator's initial reels take; 424's enumerator).</summary>
        public static List<List<int>> ToLineReel(this List<List<int>> viewReels) => viewReels.Transpose();

        /// <summary>
        /// Rows become columns: the view's [i][j] is the result's [j][i]. An empty view stays empty.
        /// </summary>
        public static List<List<int>> Transpose(this List<List<int>> viewReels)
        {
            var result = new List<List<int>>();
            if (viewReels == null || viewReels.Count == 0)
            {
                return result;
            }

            for (var j = 0; j < viewReels[0].Count; j++)
            {
                result.Add(viewReels.Select(row => row[j]).ToList());
            }

            return result;
        }

        /// <summary>
        /// The cells (reel, line) that hold one of the icons.
        /// </summary>
        public static IList<IconIndex> Find(this List<List<int>> viewReels, IEnumerable<int> iconIds)
        {
            var ids = new HashSet<int>(iconIds);
            var found = new List<IconIndex>();
            for (var reel = 0; reel < viewReels.Count; reel++)
            {
                for (var line = 0; line < viewReels[reel].Count; line++)
                {
                    if (ids.Contains(viewReels[reel][line]))
                    {
                        found.Add(new IconIndex(reel, line, viewReels[reel][line]));
                    }
                }
            }

            return found;
        }

        /// <summary>
        /// The cells (reel, line) that hold the icon.
        /// </summary>
        public static IList<IconIndex> Find(this List<List<int>> viewReels, int iconId) => viewReels.Find(new[] { iconId });

        /// <summary>
        /// Puts the icon in each cell that holds one of the icons.
        /// </summary>
        public static void ReplaceIcons(this List<List<int>> viewReels, IEnumerable<int> iconIds, int icon)
        {
            var ids = new HashSet<int>(iconIds);
            viewReels.For((reels, reel, line) =>
            {
                if (ids.Contains(reels[reel][line]))
                {
                    reels[reel][line] = icon;
                }
            });
        }

        /// <summary>
        /// Calls the action with the view, the reel and the line of each cell.
        /// </summary>
        public static void For(this List<List<int>> viewReels, Action<List<List<int>>, int, int> action)
        {
            for (var reel = 0; reel < viewReels.Count; reel++)
            {
                for (var line = 0; line < viewReels[reel].Count; line++)
                {
                    action(viewReels, reel, line);
                }
            }
        }

        /// <summary>
        /// A view of the size with the icon in each cell.
        /// </summary>
        public static List<List<int>> CreateViewReels(int iconId, int reelCount, int lineCount)
        {
            return Enumerable.Range(0, reelCount).Select(_ => Enumerable.Repeat(iconId, lineCount).ToList()).ToList();
        }

        /// <summary>
        /// A view of the size with the first icon (0) in each cell.
        /// </summary>
        public static List<List<int>> Generate(int reelCount, int lineCount)
        {
            return CreateViewReels(0, reelCount, lineCount);
        }

        /// <summary>
        /// A view of the size with an icon drawn from the icons in each cell.
        /// </summary>
        public static List<List<int>> RandomizeAndWrapInViewReels(IList<int> icons, int reelCount, int lineCount)
        {
            return Enumerable.Range(0, reelCount)
                .Select(_ => Enumerable.Range(0, lineCount).Select(__ => icons[Random.Next(icons.Count)]).ToList())
                .ToList();
        }

        /// <summary>
        /// A cell's place on the view counted row by row (its line times the reels, plus its reel).
        /// </summary>
        public static int GetPosition(this List<List<int>> viewReels, int reel, int line)
        {
            return line * viewReels.Count + reel;
        }

        /// <summary>
        /// The cell at a place on the view counted row by row (as GetPosition counts it), with its icon.
        /// </summary>
        public static IconIndex GetIndex(this List<List<int>> viewReels, int position)
        {
            var reel = position % viewReels.Count;
            var line = position / viewReels.Count;
            return new IconIndex(reel, line, viewReels[reel][line]);
        }

        /// <summary>
        /// A cell's position as the MAAS answers write it ("row,reel") as a location: X its line, Y its reel.
        /// </summary>
        public static Evtero.Point ToPointLocation(this string position)
        {
            var parts = position.Split(',');
            return new Evtero.Point(int.Parse(parts[0]), int.Parse(parts[1]));
        }

        /// <summary>
        /// Whether the icons hold any of the other icons.
        /// </summary>
        public static bool HasIntersection(this IEnumerable<int> icons, IEnumerable<int> others)
        {
            return icons.Intersect(others).Any();
        }

        /// <summary>
        /// Puts the icon in the index's cell (its reel and line).
        /// </summary>
        public static void ReplaceIcon(this List<List<int>> viewReels, IconIndex index, int icon)
        {
            viewReels[index.Reel][index.Line] = icon;
        }

        /// <summary>
        /// The view laid out over a number of game fields side by side: its reels repeated that many
        /// times, each field a copy.
        /// </summary>
        public static List<List<int>> ExtendGameFields(this List<List<int>> viewReels, int fieldCount)
        {
            return Enumerable.Range(0, fieldCount).SelectMany(_ => viewReels.Select(reel => reel.ToList())).ToList();
        }
    }
}
