using Slots.Common.FeatureChecker;

namespace ZALVETIA.Machines.Slot.Slot.Slot390.FastSpin
{
    /// <summary>
    /// Slot390's own features the server turns on, by the shared features' numbers (its builder casts them to
    /// FeatureType): its paytable shortcut, on which its fast spin is shown.
    /// </summary>
    public enum Slot390FeatureType
    {
        Slot390PaytableShortcutFeature = (int)FeatureType.Slot390PaytableShortcutFeature
    }
}
