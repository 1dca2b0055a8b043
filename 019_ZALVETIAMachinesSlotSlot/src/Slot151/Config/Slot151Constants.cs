using System.Collections.Generic;
using System.Linq;

namespace ZALVETIA.Machines.Slot.Slot.Slot151.Config
{
    public static class Slot151Constants
    {
        public const int ScatterIconDefaultId = 1;
        public const int ScatterIconJackpotId = 23;
        public const int ScatterBustedDefaultId = 22;
        public const int ScatterBustedJackpotId = 36;

        public const int WildIconDefaultId = 2;
        public const int WildIconJackpotId = 24;
        public const int WildIconMysteryId = 48;

        /// <summary>
        /// Fourteen through twenty-one, eight ids.
        /// </summary>
        public static readonly IList<int> WildIconDefaultIds = Enumerable.Range(14, 8).ToList();
        /// <summary>
        /// Fifty-one through sixty-two, twelve ids.
        /// </summary>
        public static readonly IList<int> WildIconMultiplyingIds = Enumerable.Range(51, 12).ToList();

        /// <summary>
        /// These ids must match the literals used by the popup and multiplier component, which do
        /// not reference these constants.
        /// </summary>
        /// <summary>The mystery icon whose landing the slot animates (read as the mystery wild).</summary>
        public const int EggsDragonsMajorMysteryIndex = WildIconMysteryId;

        /// <summary>The scatter icons' landing animations (their names invented: no file names them).</summary>
        public const string Leopard = "leopard";
        public const string ScatterJackpotWild = "scatter_jackpot_wild";

        public const string BoostObjectId = "boostOpen";
        public const string FreeSpinsLabel = "fs_num";
        public const string BoostNumPattern = "boost_num{0}";
        public const string MultiplierPanel = "freeSpinsPanel";
        public const string MultiplierLabel = "multiplierLabel";
        public const string PanelEmptyState = "empty";
        public const string PanelHiddenState = "hidden";
    }
}
