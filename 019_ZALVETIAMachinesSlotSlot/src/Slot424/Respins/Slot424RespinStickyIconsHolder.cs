/*
 * Keeps the set of sticky icon positions for the re-spins. Adding a position already present
 * changes nothing, and AddStickyIconsRange adds each position in turn.
 */
using System.Collections.Generic;
using Evtero;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.Respins
{
    public class Slot424RespinStickyIconsHolder
    {
        private readonly HashSet<Point> _stickyIcons = new HashSet<Point>();

        public void AddStickyIcon(Point icon)
        {
            _stickyIcons.Add(icon);
        }

        public void ClearIcons()
        {
            _stickyIcons.Clear();
        }

        /// <summary>
        /// Returns the live set, not a copy, so a caller's changes show here and ClearIcons empties
        /// what callers hold.
        /// </summary>
        public HashSet<Point> GetStickyIcons()
        {
            return _stickyIcons;
        }

        public bool ContainsSticky(Point point)
        {
            return _stickyIcons.Contains(point);
        }
        
        public void AddStickyIconsRange(List<Point> positions)
        {
            foreach (Point position in positions)
            {
                AddStickyIcon(position);
            }
        }
    }
}
