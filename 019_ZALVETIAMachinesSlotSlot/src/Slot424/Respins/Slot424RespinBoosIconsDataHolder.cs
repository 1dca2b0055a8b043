/*
 * Keeps a list of boosted icon positions for the re-spins, matched by Point equality. Duplicates
 * are kept, and a lookup scans the list.
 */
using System.Collections.Generic;
using Evtero;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.Respins
{
    public class Slot424RespinBoosIconsDataHolder
    {
        private List<Point> _boostedIcons = new List<Point>();

        public void AddBoostedIcon(Point icon)
        {
            _boostedIcons.Add(icon);
        }

        public void ClearBoostedIcons()
        {
            _boostedIcons.Clear();
        }

        public bool IsIconBoosted(Point icon)
        {
            return _boostedIcons.Contains(icon);
        }
    }
}
