/*
 * Holds fixed grid data for giant icons: one anchor point for the single layout and two anchors,
 * (1, 0) and (6, 0), for the double layout. The single IconIndex list has nine entries whose first
 * two arguments span 1–3 and 0–2. The double list repeats those nine and adds nine more spanning
 * 6–8 and 0–2, the same 3 by 3 spread shifted to start at the second anchor's first coordinate, 18
 * entries in all.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Core.BaseGame;
using Evtero;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.Configs
{
    public class Slot409GiantIconsConfig
    {
        public readonly Point GiantIconPosition = new Point(1, 0);

        public readonly IList<Point> GiantIconDoubleRsPositions = new List<Point>() { new Point(1, 0), new Point(6, 0) };

        public readonly IList<IconIndex> SingleGiantIconPositions = new List<IconIndex>
        {
            new IconIndex(1, 0, 0, true),
            new IconIndex(2, 0, 0, true),
            new IconIndex(3, 0, 0, true),
            new IconIndex(1, 1, 0, true),
            new IconIndex(2, 1, 0, true),
            new IconIndex(3, 1, 0, true),
            new IconIndex(1, 2, 0, true),
            new IconIndex(2, 2, 0, true),
            new IconIndex(3, 2, 0, true)
        };

        public readonly IList<IconIndex> DoubleGiantIconPositions = new List<IconIndex>
        {
            new IconIndex(1, 0, 0, true),
            new IconIndex(2, 0, 0, true),
            new IconIndex(3, 0, 0, true),
            new IconIndex(1, 1, 0, true),
            new IconIndex(2, 1, 0, true),
            new IconIndex(3, 1, 0, true),
            new IconIndex(1, 2, 0, true),
            new IconIndex(2, 2, 0, true),
            new IconIndex(3, 2, 0, true),
            new IconIndex(6, 0, 0, true),
            new IconIndex(7, 0, 0, true),
            new IconIndex(8, 0, 0, true),
            new IconIndex(6, 1, 0, true),
            new IconIndex(7, 1, 0, true),
            new IconIndex(8, 1, 0, true),
            new IconIndex(6, 2, 0, true),
            new IconIndex(7, 2, 0, true),
            new IconIndex(8, 2, 0, true)
        };
    }
}
