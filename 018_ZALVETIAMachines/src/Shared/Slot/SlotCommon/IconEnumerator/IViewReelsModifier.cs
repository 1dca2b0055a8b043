using System;
using System.Collections.Generic;
using System.Linq;
using Evtero.Ext.Utils;
using ZALVETIA.Machines.Core.BaseGame;

namespace ZALVETIA.Machines.Shared.Slot.SlotCommon.IconEnumerator
{
    /// <summary>
    /// Changes a view's icons in place (a view: a list of reels of icon ids).
    /// </summary>
    public interface IViewReelsModifier
    {
        void Modify(List<List<int>> viewReels);
    }

    public static class ViewReelsModifierExtensions
    {
        /// <summary>
        /// The view changed by the modifier (the same list, for the next call).
        /// </summary>
        public static List<List<int>> ApplyModifier(this List<List<int>> viewReels, IViewReelsModifier modifier)
        {
            modifier.Modify(viewReels);
            return viewReels;
        }
    }

    /// <summary>
    /// Each icon of the pool becomes one of the icons, drawn at random cell by cell.
    /// </summary>
    public class ReplacePoolIconsWithRandomIconViewReelsModifier : IViewReelsModifier
    {
        private readonly ICollection<int> _pool;
        private readonly IList<int> _icons;

        public ReplacePoolIconsWithRandomIconViewReelsModifier(IEnumerable<int> pool, IList<int> icons)
        {
            _pool = new HashSet<int>(pool);
            _icons = icons;
        }

        public void Modify(List<List<int>> viewReels)
        {
            foreach (var reel in viewReels)
            {
                for (var line = 0; line < reel.Count; line++)
                {
                    if (_pool.Contains(reel[line]))
                    {
                        reel[line] = _icons.RandomElement();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Each reel that holds the icon becomes one tall symbol: its top cell the tall symbol, the cells below it
    /// the empty icon (as 442's sticky tall wild draws a reel of its wild).
    /// </summary>
    public class IconToTallSymbolViewReelModifier : IViewReelsModifier
    {
        private readonly int _icon;
        private readonly int _tallSymbol;
        private readonly int _noIcon;

        public IconToTallSymbolViewReelModifier(int icon, int tallSymbol, int noIcon)
        {
            _icon = icon;
            _tallSymbol = tallSymbol;
            _noIcon = noIcon;
        }

        public void Modify(List<List<int>> viewReels)
        {
            foreach (var reel in viewReels.Where(reel => reel.Contains(_icon)))
            {
                for (var line = 0; line < reel.Count; line++)
                {
                    reel[line] = line == 0 ? _tallSymbol : _noIcon;
                }
            }
        }
    }

    /// <summary>
    /// Each of the cells named (by reel and line) becomes one of the icons, drawn at random cell by cell.
    /// </summary>
    public class ReplacePoolIconIndexesWithRandomIconViewReelsModifier : IViewReelsModifier
    {
        private readonly IEnumerable<IconIndex> _cells;
        private readonly IList<int> _icons;

        public ReplacePoolIconIndexesWithRandomIconViewReelsModifier(IEnumerable<IconIndex> cells, IList<int> icons)
        {
            _cells = cells;
            _icons = icons;
        }

        public void Modify(List<List<int>> viewReels)
        {
            foreach (var cell in _cells)
            {
                viewReels[cell.Reel][cell.Line] = _icons.RandomElement();
            }
        }
    }

    /// <summary>The view's lists in reverse order (as 417's module uses it: its start's rows as its engines take them).</summary>
    public class ReverseViewReelsModifier : IViewReelsModifier
    {
        public void Modify(List<List<int>> viewReels)
        {
            viewReels.Reverse();
        }
    }

    /// <summary>The view left as it is.</summary>
    public class NullViewReelsModifier : IViewReelsModifier
    {
        public void Modify(List<List<int>> viewReels)
        {
        }
    }
}
