using System.Linq;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Slot.Slot85
{
    /// <summary>
    /// Whether the grill master runs on a spin: its view shows the grill and the spin wins (the grill's items are the
    /// spin's wins). The last spin asked about is remembered for the footer, whose win then counts up.
    /// </summary>
    internal static class KingOfGrillUtils
    {
        /// <summary>Whether the grill master ran on the last spin asked about.</summary>
        public static bool IsWinGrill { get; private set; }

        public static bool IsGrillMasterRun(SpinResponse response)
        {
            IsWinGrill = response?.ViewReels != null && response.WinLines != null && response.WinLines.Count > 0
                && response.ViewReels.Any(row => row.Contains(KingOfGrillConstants.GRILL_ICON_INDEX));
            return IsWinGrill;
        }
    }
}
